/*
 * Shows one piece of equipment with its skill sockets. Init first empties every socket slot. It
 * then fills each socket whose stored path matches a skill in the owner's skill list, or shows an
 * empty-slot label when no item is given.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UiSkillLi : MonoBehaviour
{
	// thing
	public Text txt_thingName;
	public Text txt_thingLv;
	public Text txt_thingType;
	[SerializeField]Image img_icon;
	public List<UiSkillLiSlot> slots;
	[HideInInspector]public UiSkillLiSlot selectedSlot;


	[HideInInspector]public SlotItem si;
	public void
	Init(SlotItem _si)
	{
		si = _si;
		// Every socket starts empty, so none keeps a skill of the equipment shown before.
		for (int i = 0; i < slots.Count; i++)
		{
			slots[i].Init(null, i);
		}

		if (si != null)
		{
			img_icon.sprite = _si.icon;
			txt_thingName.text = JLang.ToStr(si.fullName);
			txt_thingLv.text = string.Empty;
			txt_thingType.text = "타입";

			// init slots with skill SlotItemS
			for (int i = 0; i < _si.s.socketeds.Count; i++)
			{
				string socketed = si.s.socketeds[i];
				if (socketed != string.Empty)
				{
					// The owner is cast to Pawn and its skills are searched by path; a path with
					// no matching skill leaves that socket blank.
					SlotItemS skillSis = ((Pawn)_si.s.owner).s.skillSs.Find(x => x.path == socketed);
					if (skillSis != null)
					{
						slots[i].Init(skillSis, i);
					}
				}
			}
		}
		else
		{
			txt_thingName.text = JLang.Get("Empty Slot", "빈 슬롯");
			txt_thingLv.text = string.Empty;
			txt_thingType.text = string.Empty;
		}
	}
}
