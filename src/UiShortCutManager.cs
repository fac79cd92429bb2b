/*
 * Keeps the single shortcut bar instance and maps a controllable's shortcut-capable slots onto its
 * buttons, in list order. InitAllShortcuts uses the six left buttons, or those plus five right
 * buttons when more than six slots qualify. Each button gets a slot or is blanked. The update
 * methods re-run each button's Init with its stored slot. A click eats food, equips a thing into
 * its button index, or uses a skill.
 */
using UnityEngine;

public class UiShortCutManager : MonoBehaviour
{
	#region static
	public static UiShortCutManager ins;
	#endregion
	[SerializeField]GameObject rightBtnsRoot;
	[SerializeField]UiShortCutBtn[] leftBtns;
	[SerializeField]UiShortCutBtn[] rightBtns;
	[HideInInspector]public UiShortCutBtn[] shortCutBtns;
	Controllable ctrl;



	void
	Awake()
	{
		ins = this;
	}

	public void
	InitAllShortcuts(Controllable _ctrl = null)
	{
		// A null argument keeps the controllable from the previous call, so refreshes may omit it.
		if (_ctrl != null)
		{
			ctrl = _ctrl;
		}

		var slots = ctrl.slots.FindAll(x => GameInfo.slotTypes[x.type].isShortcutAvailable == true);

		// Seven to eleven qualifying slots use both sides; any slot past the eleventh gets no
		// button.
		var isAllUse = slots.Count > 6;
		if (isAllUse)
		{
			rightBtnsRoot.SetActive(true);
			shortCutBtns = new UiShortCutBtn[11];
			for (int i = 0; i < 6; i++)
			{
				shortCutBtns[i] = leftBtns[i];
			}
			for (int i = 0; i < 5; i++)
			{
				shortCutBtns[i + 6] = rightBtns[i];
			}
		}
		else
		{
			rightBtnsRoot.SetActive(false);
			shortCutBtns = new UiShortCutBtn[6];
			for (int i = 0; i < 6; i++)
			{
				shortCutBtns[i] = leftBtns[i];
			}
		}

		for (int i = 0; i < shortCutBtns.Length; i++)
		{
			if (i < slots.Count)
			{
				var slotData = slots[i];
				// Slot and button reference each other, so the slot can reach its button later.
				slotData.shortCutBtn = shortCutBtns[i];
				shortCutBtns[i].Init(slots[i]);
			}
			else
			{
				shortCutBtns[i].Init(null);
			}
		}
	}

	public void
	UpdateAllShortcusts()
	{
		for (int i = 0; i < shortCutBtns.Length; i++)
		{
			// Each button keeps the slot InitAllShortcuts gave it.
			shortCutBtns[i].Init(shortCutBtns[i].slot);
		}
	}

	public void
	UpdateShortcut(int _idx)
	{
		// _idx must be below the current button count, which is 6 or 11.
		shortCutBtns[_idx].Init(shortCutBtns[_idx].slot);
	}

	public void
	OnClick_shortCut(int _idx)
	{
		var si = shortCutBtns[_idx].si;
		// A locked controllable, an empty button or an unusable item ends the click with no
		// effect.
		if (ctrl.canChangeSI == false)
		{
			return;
		}
		if (si == null)
		{
			return;
		}
		if (si.s.canUse == false)
		{
			return;
		}

		if (si is Thing)
		{
			var th = (Thing)si;
			var thingType = th.type;
			switch (thingType)
			{
				case Thing.Type.Food:
					ctrl.UseSlotItem(th.s);
					break;
				default:
					var btnIdx = th.btnIndex;
					// The thing already at this index in btnThings is given -1 before the clicked
					// thing is given the index and used.
					if (ctrl.btnThings[btnIdx] != null)
					{
						ActorStatic.SetBtnIdx(ctrl.btnThings[btnIdx].s, -1);
					}
					ActorStatic.SetBtnIdx(th.s, btnIdx);
					ctrl.UseSlotItem(th.s);
					break;
			}
		}
		else if (si is Skill)
		{
			var skill = (Skill)si;
			skill.Use(ctrl, true);
		}
	}
}
