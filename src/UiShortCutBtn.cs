/*
 * Drives one shortcut button. Init binds it to a slot's item and shows or hides its parts. It also
 * reads the item's cool-down stat and, for weapons, the magazine data and ammo stack, then
 * disables the button when the stage's allowed thing types exclude the item. While enabled, Update
 * refreshes the count text and cool-down fill about every 0.1 seconds instead of every frame. The
 * item is handed this button through SetShortcutBtn, and the manager refreshes the button by
 * re-running Init with the stored slot.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UiShortCutBtn : MonoBehaviour
{
	public SlotItem si;
	[SerializeField]Button btn;
	[SerializeField]Image img_icon;
	[SerializeField]Image img_coolTime;
	[SerializeField]Image img_disable;
	[SerializeField]Image[] img_selectedMarks;
	[SerializeField]Text txt_name;
	[SerializeField]Text txt_ammo;
	/// <summary>
	/// Stored even when null or empty, so a later Init with the same slot can rebuild or blank the
	/// button.
	/// </summary>
	[HideInInspector]public Slot slot;
	StatS coolTime;
	StatS magCapa;
	ActorData ammoInMag;
	SlotItemS ammoS;
	/// <summary>
	/// Reciprocal of the cool-down maximum, so the fill is one multiply: m = 5 gives 0.2, and c =
	/// 2.5 fills half the image.
	/// </summary>
	float coolTimeModiR;
	float t = 0;
	public Thing thing;
	StringBuilder sb_ammo = new StringBuilder();

	/// <summary>
	/// Null slot or empty slot hides every part, unbinds the item and disables Update; otherwise the
	/// button binds to the item and refreshes all parts.
	/// </summary>
	public void
	Init(Slot _slot)
	{
		slot = _slot;
		if (_slot == null || _slot.si == null)
		{
			img_icon.gameObject.SetActive(false);
			img_coolTime.gameObject.SetActive(false);
			img_disable.gameObject.SetActive(false);
			txt_name.gameObject.SetActive(false);
			txt_ammo.gameObject.SetActive(false);
			// -1 matches no index, so every select mark is hidden.
			ToggleSelectMark(-1);
			si = null;
			// Turning the component off stops Update from touching the blank button.
			enabled = false;
			return;
		}

		si = _slot.si;
		img_icon.sprite = si.icon;
		txt_name.text = JLang.ToStr(si.fullName);
		txt_ammo.text = string.Empty;
		img_icon.gameObject.SetActive(true);
		txt_name.gameObject.SetActive(true);
		txt_ammo.gameObject.SetActive(true);

		// Cleared first so a button rebound to a skill drops the previous thing.
		thing = null;
		if (si is Thing)
		{
			thing = (Thing)si;
		}

		si.SetShortcutBtn(this);

		for (int i = 0; i < img_selectedMarks.Length; i++)
		{
			img_selectedMarks[i].gameObject.SetActive(false);
		}

		// The item's own button index picks the visible mark; an index outside the array shows
		// none.
		ToggleSelectMark(si.s.btn);

		coolTime = StatStatic.Get(si.s.statSs, StatType.CoolTime);
		if (coolTime != null)
		{
			coolTimeModiR = 1 / coolTime.m;
		}
		img_coolTime.gameObject.SetActive(coolTime != null);

		if (si is WeaponBase)
		{
			var wpn = (WeaponBase)si;
			// Only weapons set the magazine data and ammo stack that the default branch of Update
			// reads.
			ammoInMag = ActorStatic.Get(wpn.s.datas, ActorData.Type.AmmoInMag);
			ammoS = wpn.ammoS;
		}

		bool disable = false;
		// An empty or null allowed list means every type is allowed; a skill has no thing type and
		// is never disabled.
		if (thing != null && Stage.ins.allowedThingTypes != null && Stage.ins.allowedThingTypes.Count > 0)
		{
			var thingType = thing.type;
			disable = !Stage.ins.allowedThingTypes.Contains(thingType);
		}
		img_disable.gameObject.SetActive(disable);
		btn.interactable = !disable;
		// A disabled button neither takes clicks nor refreshes its text.
		enabled = !disable;
	}

	public void
	ToggleSelectMark(int _btnIdx)
	{
		for (int i = 0; i < img_selectedMarks.Length; i++)
		{
			img_selectedMarks[i].gameObject.SetActive(i == _btnIdx);
		}
	}

	void Update()
	{
		t += Time.deltaTime;
		// t restarts at 0 instead of carrying the remainder, so refreshes land slightly over 0.1
		// seconds apart.
		if (t < 0.1f)
		{
			return;
		}
		t = 0;


		if (thing != null)
		{
			switch (thing.type)
			{
				// Any type not listed below shows the magazine value over the stack quantity, e.g.
				// "12/90".
				default:
					sb_ammo.Length = 0;
					sb_ammo.AppendFormat("{0}/{1}", ammoInMag.v, ammoS.q);
					txt_ammo.text = sb_ammo.ToString();
					break;
				case Thing.Type.Melee:
				case Thing.Type.Knife:
				case Thing.Type.FpsFist:
				case Thing.Type.FpsMelee:
				case Thing.Type.FpsKnife:
				case Thing.Type.Hand:
					break;
				case Thing.Type.Grenade:
				case Thing.Type.FpsThrow:
					txt_ammo.text = thing.s.q.ToString();
					break;
				case Thing.Type.Food:
					// Food counts its own cool-down down by 0.1 per refresh, which matches the
					// throttle, and stops once c drops below zero: c = 0.05 becomes -0.05 and then
					// stays there.
					if (coolTime.c >= 0)
					{
						coolTime.c -= 0.1f;
					}
					img_coolTime.fillAmount = coolTime.c * coolTimeModiR;
					txt_ammo.text = thing.s.q.ToString();
					break;
			}
		}
		else
		{
			// Non-thing items only display the fill; nothing here counts their cool-down down.
			if (coolTime != null)
			{
				img_coolTime.fillAmount = coolTime.c * coolTimeModiR;
			}

		}
	}
}
