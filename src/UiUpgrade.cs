using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Upgrade popup of the gear screen: two copies of an item merge, at the item's success chance for
/// its level, into one copy a level higher, which stacks with copies already at that level; the
/// result is saved.
/// </summary>
public class UiUpgrade : MonoBehaviour {
	[SerializeField]	Text				txt_name;
	[SerializeField]	Text				txt_lvBefore;
	[SerializeField]	Text				txt_lvAfter;
	[SerializeField]	Text				txt_quantity;
	[SerializeField]	Text				txt_chance;
	[SerializeField]	Button				btn_confirmUpgrade;
	[SerializeField]	Button				btn_cancelUpgrade;
	[SerializeField]	UiInventoryManager	uiInven;

	SlotItemS	siS;

	void Awake () {
		btn_confirmUpgrade.onClick.AddListener(OnClick_confirmUpgrade);
		btn_cancelUpgrade.onClick.AddListener(Hide);
		gameObject.SetActive(false);
	}

	public void Show (UiActorDescription.Data _data, SlotItemS _siS) {
		siS = _siS;
		if (siS.p == null) { siS.p = Resources.Load<SlotItem>(siS.path); }

		gameObject.SetActive(true);
		txt_name.text = _data != null && _data.skin ? JLang.ToStr(_data.skin.fullName) : JLang.ToStr(siS.p.fullName);
		txt_lvBefore.text = "Lv." + siS.l;
		txt_lvAfter.text = "Lv." + (siS.l + 1);
		txt_quantity.text = JLang.Get(
			"Merge 2 of " + siS.q + " into 1 of Lv." + (siS.l + 1),
			siS.q + "개 중 2개를 Lv." + (siS.l + 1) + " 1개로 합칩니다.");
		int chance_ = Mathf.RoundToInt(siS.p.GetChanceToUpgradeSuccess(siS.l) * 100f);
		txt_chance.text = JLang.Get("Success chance " + chance_ + "%", "성공 확률 " + chance_ + "%");
		btn_confirmUpgrade.interactable = siS.p.canUpgrade && siS.q > 1;
	}

	public void Hide () {
		gameObject.SetActive(false);
	}

	void OnClick_confirmUpgrade () {
		if (!siS.p.canUpgrade || siS.q < 2) {
			Jui.ins.ShowToast(Jui.Type.Error, JLang.Get("Two copies are needed to upgrade.", "업그레이드하려면 2개가 필요합니다."), 1.5f);
			return;
		}
		var thingSs_ = User.ins.s.pawnSs[0].thingSs;
		int lvTo_ = siS.l + 1;
		float chance_ = siS.p.GetChanceToUpgradeSuccess(siS.l);
		siS.q -= 2;

		// A failed roll spends the two copies and gives no level.
		if (Random.Range(0f, 1f) >= chance_) {
			if (siS.q <= 0) { thingSs_.Remove(siS); }
			User.ins.SaveAllAndSync();
			Hide();
			Jui.ins.ShowToast(Jui.Type.Error, JLang.Get("Upgrade failed.", "업그레이드에 실패했습니다."), 1.5f);
			uiInven.UpdateExpandedList();
			uiInven.OnItemChanged();
			return;
		}

		SlotItemS upS_ = thingSs_.Find(x => x != siS && x.path == siS.path && x.l == lvTo_
			&& x.skinS.na == siS.skinS.na && x.skinS.gr == siS.skinS.gr);
		if (upS_ != null) {
			upS_.q++;
		} else {
			upS_ = siS.Duplicate();
			upS_.l = lvTo_;
			upS_.q = 1;
			upS_.slot = 1000;
			upS_.btn = -1;
			thingSs_.Add(upS_);
		}
		upS_.isNew = true;

		// An equipped item stays equipped as its upgraded copy.
		if (siS.slot < 1000) {
			upS_.slot = siS.slot;
			upS_.btn = siS.btn;
			siS.slot = 1000;
			siS.btn = -1;
		}
		if (siS.q <= 0) { thingSs_.Remove(siS); }

		User.ins.SaveAllAndSync();
		Hide();
		Jui.ins.ShowToast(Jui.Type.Notice, JLang.Get("Upgraded to Lv." + lvTo_ + ".", "Lv." + lvTo_ + "(으)로 업그레이드되었습니다."), 1.5f);

		uiInven.UpdateExpandedList();
		uiInven.OnItemChanged();
	}
}
