/*
 * One skill socket of a UiSkillLi, kept in step with the equipment's socketeds list. Init with a
 * skill erases that skill's path from every entry and writes it at the given index; with null it
 * only hides the icon. Dragging a socket icon lifts it to the canvas root. Dropping it on another
 * socket moves the skill, while a dropped skill card must match the equipment's thing type. An
 * icon released outside every socket empties its own socket.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UiSkillLiSlot : MonoBehaviour, IDropHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler
{
	UiSkillLi uiSkillLi;
	[SerializeField]Image img_icon;
	RectTransform rt_icon;
	public SlotItemS siS;
	Vector2 dragStartPos;
	Transform dragStartRoot;
	/// <summary>
	/// Set false when a drag starts and true by whichever socket receives the drop, so OnEndDrag
	/// knows whether to empty the source.
	/// </summary>
	[HideInInspector] public bool isIconDropedOnSlot;
	int uiSkillSlotIdx;


	void
	Awake()
	{
		uiSkillLi = GetComponentInParent<UiSkillLi>();
		// The socketeds index this socket writes when a drop lands on it.
		uiSkillSlotIdx = uiSkillLi.slots.IndexOf(this);
		rt_icon = img_icon.rectTransform;
	}

	public void
	Init(SlotItemS _siS, int _idx)
	{
		siS = _siS;
		if (siS != null)
		{
			img_icon.gameObject.SetActive(true);
			img_icon.sprite = siS.p.icon;

			// Reads the parent's current item, so uiSkillLi.si must be set before any non-null
			// Init.
			for (int i = 0; i < uiSkillLi.si.s.socketeds.Count; i++)
			{
				if(uiSkillLi.si.s.socketeds[i] == _siS.path)
				{
					uiSkillLi.si.s.socketeds[i] = string.Empty;
				}
			}

			uiSkillLi.si.s.socketeds[_idx] = siS.path;
		}
		else
		{
			img_icon.gameObject.SetActive(false);
			img_icon.sprite = null;
		}
	}

	public void
	OnDrop(PointerEventData eventData)
	{
		// The source is flagged before its OnEndDrag runs, so that handler keeps the skill instead
		// of emptying it.
		if(uiSkillLi.selectedSlot)
		{
			uiSkillLi.selectedSlot.isIconDropedOnSlot = true;
		}

		// With no selected object the drop is handled as a socket-to-socket move; the loop below
		// then blanks the source socket, which holds the same skill.
		if (eventData.selectedObject == null)
		{
			if(uiSkillLi.selectedSlot)
			{
				Init(uiSkillLi.selectedSlot.siS, uiSkillSlotIdx);
			}
			// 이동만 한경우
			// 내 가 기존에 가지고있던 스킬카드중 같은게 있으면 null 로 만들어준다.
			for (int i = 0; i < uiSkillLi.slots.Count; i++)
			{
				if (uiSkillLi.slots[i] != this && uiSkillLi.slots[i].siS == siS)
				{
					uiSkillLi.slots[i].Init(null, uiSkillSlotIdx);
				}
			}
		}
		else
		{
			var slotItem = eventData.selectedObject.GetComponent<UiSlotItem>();
			var skillData = (Skill)slotItem.siS.p;
			if (uiSkillLi.si)
			{
				var thing = (Thing)uiSkillLi.si;
				// The skill fits only when its required types include the equipment's thing type.
				var isFit = skillData.requiredThingTypes.Exists(x => x == thing.type);
				if (isFit)
				{
					Init(slotItem.siS, uiSkillSlotIdx);

					// 내 가 기존에 가지고있던 스킬카드중 같은게 있으면 null 로 만들어준다.
					for (int i = 0; i < uiSkillLi.slots.Count; i++)
					{
						if (uiSkillLi.slots[i] != this && uiSkillLi.slots[i].siS == siS)
						{
							uiSkillLi.slots[i].Init(null, uiSkillSlotIdx);
						}
					}
				}
				else
				{
					Jui.ins.ShowToast(Jui.Type.Error, JLang.Get("Invalid equipment type", "스킬을 장착할 수 없는 장비타입입니다."), 2, false, true);
				}
			}
			else
			{
				Jui.ins.ShowToast(Jui.Type.Error, JLang.Get("Equip a item in the inventory tap first.", "인벤토리탭에서 장비를 먼저 장착하세요."), 2, false, true);
			}
		}
	}

	public void
	OnBeginDrag(PointerEventData eventData)
	{
		uiSkillLi.selectedSlot = this;
		// Position and parent are saved for OnEndDrag; reparenting to the root adds the icon as
		// the root's last child while it follows the pointer.
		dragStartPos = rt_icon.position;
		dragStartRoot = rt_icon.parent;
		rt_icon.SetParent(rt_icon.root);

		uiSkillLi.selectedSlot.isIconDropedOnSlot = false;
	}

	public void
	OnDrag(PointerEventData eventData)
	{
		rt_icon.position = Input.mousePosition;
	}

	public void
	OnEndDrag(PointerEventData eventData)
	{
		rt_icon.SetParent(dragStartRoot);
		// The icon always returns to its socket, and only a release outside every socket empties
		// it.
		rt_icon.position = dragStartPos;
		if (uiSkillLi.selectedSlot.isIconDropedOnSlot == false)
		{
			Init(null, uiSkillSlotIdx);

			if (uiSkillLi.si == null)
			{
				return;
			}


			// Init(null) leaves socketeds alone, so the entry is cleared here.
			uiSkillLi.si.s.socketeds[uiSkillSlotIdx] = string.Empty;
		}
	}

	public void
	OnPointerClick(PointerEventData eventData)
	{
	}
}
