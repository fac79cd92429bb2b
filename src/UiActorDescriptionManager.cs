/*
 * Fills an item or pawn description panel from a UiActorDescription.Data: name and grade colour,
 * level, the skin's own options, options from other held items, sell price, stats and consumable
 * buffs. Apply stores the data that UpdateStats later reads, so UpdateStats needs a prior Apply
 * with non-null data. The layout is rebuilt at the end so sizes match the new text.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UiActorDescriptionManager : MonoBehaviour {

	[SerializeField]
	Image img_name;
	[SerializeField]
	Text txt_name;
	[SerializeField]
	Text txt_gradeAndLevel;
	[SerializeField]
	Text txt_stats;
	[SerializeField]
	GameObject gap_optBySelf;
	[SerializeField]
	Text txt_optBySelfTitle;
	[SerializeField]
	Text txt_optBySelf;
	[SerializeField]
	GameObject gap_optByOthers;
	[SerializeField]
	Text txt_optByOtherTitle;
	[SerializeField]
	Text txt_optByOthers;
	[SerializeField]
	Text txt_sellPrice;
	[HideInInspector]
	public float sellPrice;
	[SerializeField]
	RectTransform rt_vLayout;

	UiActorDescription.Data data;
	public void Apply (UiActorDescription.Data _data) {
		data = _data;
		if (_data == null) {
			print("no UiActorDescriptionManager data..");
			return;
		}

		var skin = GameInfo.GetSkinPrefab(_data.skinS.na);
		var grInfo = GameInfo.ins.grades.Find((x)=>x.grade == _data.grade);
		if (txt_name) {
			img_name.color = grInfo.color;
			txt_name.text = JLang.ToStr(skin.fullName);
		}

		if (txt_gradeAndLevel) {
			txt_gradeAndLevel.text = JLang.ToStr(grInfo.name)+_data.lv;
		}
		txt_optBySelf.text = string.Empty;
		if (txt_optBySelf) {
			var opts = skin.options;
			if (opts!=null) {
				// Grade caps how many of the skin's options show: a grade whose integer value is 2
				// shows the first two options at most.
				var availableOptLength = Mathf.Min(skin.options.Count, (int)_data.grade);
				for (int i = 0; i < availableOptLength; i++) {
					var option = opts[i];
					if (i!=0) {
						txt_optBySelf.text += "\n";
					}
                    txt_optBySelf.text += option.GetDescription(skin, _data.lv);
				}
			}
		}

		var descriptionOptBySelfExist = txt_optBySelf.text!=string.Empty;
		gap_optBySelf.SetActive(descriptionOptBySelfExist);
		txt_optBySelfTitle.gameObject.SetActive(descriptionOptBySelfExist);
		txt_optBySelf.gameObject.SetActive(descriptionOptBySelfExist);

		if (txt_optByOthers) {
			txt_optByOthers.text = string.Empty;
			if (_data.ctrl && _data.ctrl.opts_applied != null) {
				// Non-thing actors match options of type All; for things, options held by the
				// thing's own slot are left out.
				Thing.Type thingType_ = Thing.Type.All;
				int slotNo_ = -1000;
				if (_data.actor is Thing) {
					thingType_ = (_data.actor as Thing).type;
					slotNo_ = (_data.actor as Thing).s.slot;
				}
				var opts = _data.ctrl.opts_applied.FindAll((x)=>x.thingType == thingType_ && x.optHolderSlotNo != slotNo_);
				for (int i = 0; i < opts.Count; i++) {
					var option = opts[i];
					if (i!=0) {
						txt_optByOthers.text += "\n";
					}
					txt_optByOthers.text += JLang.ToStr(option.optHolder.fullName) + " > " + option.GetDescription(skin, option.lv);
				}
			}
		}
		if (txt_optByOtherTitle) {
			txt_optByOtherTitle.gameObject.SetActive(txt_optByOthers.text != string.Empty);
		}

		if (txt_sellPrice) {
			// Price grows geometrically with level from the skin's priceR fields, shown with group
			// separators and no decimals.
			sellPrice = JMethod.GetGeometricSequence(skin.priceR.i, skin.priceR.f, _data.lv);
			txt_sellPrice.text = sellPrice.ToString("N0");
		}

		UpdateStats();
		if (_data.actor is Thing) {
			var thing = _data.actor as Thing;
			if (thing.slotType == Slot.Type.Consumable) {
				// Indexed by the grade's integer value, so grade 0 scales buffs by 1 and grade 4
				// by 1.4.
				var appliedFactors = new float[]{1, 1.1f, 1.2f, 1.3f, 1.4f};
				for (int i = 0; i < thing.buffsOnUse.Count; i++) {
					var buff_ = GameInfo.ins.buffs.Find((buff)=>buff.type == thing.buffsOnUse[i]);
					buff_.ApplyGradeAndLv(appliedFactors[(int)_data.grade], _data.lv);
					txt_stats.text += "\n"+buff_.GetDescription(_data.uiAd);
				}
			}
		}

		// Forces the vertical layout to resize now rather than on a later layout pass.
		LayoutRebuilder.ForceRebuildLayoutImmediate(rt_vLayout);
	}
	public void UpdateStats () {
		txt_stats.text = string.Empty;
        for (int i = 0; i < data.statInfos.Count; i++) {
            var si = data.statInfos[i];
			// Stats with a zero value are skipped; shown values are scaled by multiplier and
			// rounded to two decimals, e.g. 1.2345 with multiplier 1 gives 1.23.
			if (si.statS.m != 0) {
				if (txt_stats.text != string.Empty) {
					txt_stats.text += "\n";
				}
				txt_stats.text += JLang.ToStr(si.name)+" : "+
				JLang.ToStr(si.prefix)+Mathf.Round(si.statS.m*si.multiplier*100)/100+JLang.ToStr(si.suffix);
			}
        }
	}
}
