/*
 * The draggable card for one item stack. Init parents it under a UiSlot's item root, and UpdateUI
 * shows condition, name, level, quantity, an equipped tag and a disabled overlay. Before lifting
 * the card to the canvas root, a drag records its parent, position, sibling index and owner. A
 * release outside every UiSlot restores all four; a drop on a UiSlot is left to that slot. Cards
 * owned by an unlimited shop leave a duplicate card with a copied stack in their place.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UiSlotItem : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler
{

	/// <summary>
	/// Static and shared by every card, so it holds the parent of whichever card most recently
	/// began a drag.
	/// </summary>
	public static Transform startParent;
	int startSiblingIdx;
	Vector3 startPosition;
	Actor startOwner;

	[SerializeField]Image img_icon;
	[SerializeField]Image img_selectMark;
	[SerializeField]Image img_gloss;
	[SerializeField]Image img_condition;
	[SerializeField]Image img_bg;
	[SerializeField]Image img_disable;
	[SerializeField]Text txt_name;
	[SerializeField]Text txt_lv;
	[SerializeField]Text txt_quantity;
	[SerializeField]Text txt_equiped;

	[HideInInspector] public SlotItemS siS;
	[HideInInspector] public UiSlot uiSlot;
	[HideInInspector] public RectTransform rectTr;

	[HideInInspector] public Del_onClick del_onClick;
	[HideInInspector] public UiSlotLi uiSlotLi;
	/// <summary>
	/// The copy left in place at drag start for shop cards; it is destroyed when this card is
	/// released outside every slot.
	/// </summary>
	[HideInInspector] public UiSlotItem duplicatedUsi;

	public delegate void Del_onClick(UiSlotItem _usi);

	void
	Awake()
	{
		rectTr = gameObject.GetComponent<RectTransform>();
	}

	public void
	Init(SlotItemS _siS, UiSlot _uiSlot)
	{
		siS = _siS;
		uiSlot = _uiSlot;
		uiSlotLi = _uiSlot.uiSlotLi;

		JMethod.AttachTo(gameObject, uiSlot.uiSlotItemRoot, Vector3.zero);

		img_icon.sprite = siS.p.icon;
		img_selectMark.gameObject.SetActive(false);
		img_gloss.gameObject.SetActive(false);

		UpdateUI();
	}

	public void
	UpdateUI()
	{
		var condition = StatStatic.Get(siS.statSs, StatType.Condition);
		if (condition == null)
		{
			img_condition.fillAmount = 0;
		}
		else
		{
			// Mathf.Lerp clamps its fraction to 0..1, so the fill is the remaining share: c = 30
			// of m = 100 gives 0.7, and c above m gives 0.
			img_condition.fillAmount = Mathf.Lerp(1, 0, condition.c / condition.m);
		}

		txt_name.text = JLang.ToStr(siS.p.fullName);
		txt_lv.text = siS.l.ToString();

		if (siS.owner == GameManager.ins.localCtrl && siS.slot < 1000)
		{
			txt_equiped.gameObject.SetActive(true);
		}
		else
		{
			txt_equiped.gameObject.SetActive(false);
		}
		txt_quantity.text = "X" + siS.q;

		if (siS.canUse)
		{
			img_disable.gameObject.SetActive(false);
		}
		else
		{
			img_disable.gameObject.SetActive(true);
		}
	}

	public void
	Select(bool _isOn)
	{
		img_selectMark.gameObject.SetActive(_isOn);
		img_gloss.gameObject.SetActive(_isOn);
	}

	public void
	MoveTo(UiSlot _uiSlot)
	{
		uiSlot = _uiSlot;
		// Moving changes the stack's slot number as well as the card's parent, then snaps the card
		// to the root's origin.
		siS.slot = _uiSlot.uiSlotIdx;
		rectTr.SetParent(_uiSlot.uiSlotItemRoot);
		rectTr.anchoredPosition = Vector3.zero;
	}

	public void
	MoveBackToStartPosition()
	{
		rectTr.parent = startParent;
		rectTr.position = startPosition;
		rectTr.SetSiblingIndex(startSiblingIdx);
		// The owner is restored along with the transform, undoing any ownership change made during
		// the drag.
		siS.owner = startOwner;
	}


	public void OnBeginDrag(PointerEventData eventData)
	{
		// All three drag handlers are gated by the item's own flag and by UiPlayer's flag.
		if (siS.p.canDragUSI == false)
		{
			return;
		}
		if (UiPlayer.ins.canDragUSI)
		{
			if (siS.owner is ShopInGameUnlimited)
			{
				duplicatedUsi = Duplcicate();
			}


			startOwner = siS.owner;
			startParent = this.transform.parent;
			startPosition = this.transform.position;
			startSiblingIdx = this.transform.GetSiblingIndex();
			// The lifted card stops catching raycasts, so the pointer can reach the UiSlot beneath
			// it and that slot's OnDrop fires.
			GetComponent<Image>().raycastTarget = false;
			this.transform.parent = this.transform.root;
		}
	}

	public UiSlotItem
	Duplcicate()
	{
		// Clones this card at the same local transform and sibling index, with a separate stack
		// copy that keeps the owner and data; a click on the copy selects it through UiPlayer.
		var dup = Instantiate(this);
		JMethod.AttachTo(dup.gameObject, this.transform.parent, this.transform.localPosition, this.transform.localEulerAngles, this.transform.localScale);
		dup.transform.SetSiblingIndex(this.transform.GetSiblingIndex());
		dup.siS = siS.Duplicate();
		dup.siS.owner = siS.owner;
		dup.siS.p = siS.p;

		dup.del_onClick = (UiSlotItem duplicatedUsi_) => {
			UiPlayer.ins.SelectUiSlotItem(duplicatedUsi_);
		};
		return dup;
	}

	public void OnDrag(PointerEventData eventData)
	{
		if (siS.p.canDragUSI == false)
		{
			return;
		}
		if (UiPlayer.ins.canDragUSI)
		{
			rectTr.position = Input.mousePosition;
		}
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		if (siS.p.canDragUSI == false)
		{
			return;
		}

		if (UiPlayer.ins.canDragUSI)
		{
			// Raycasts are turned back on at every release, so the card can be clicked and dragged
			// again.
			GetComponent<Image>().raycastTarget = true;

			// UI 바깥에 놨을 때: the copy left in the shop's listing goes as the card returns.
			if (rectTr.GetComponentInParent<UiSlot>() == null)
			{
				if (duplicatedUsi) Destroy(duplicatedUsi.gameObject);
				MoveBackToStartPosition();
			}
		}
	}

	public void
	OnPointerClick(PointerEventData eventData)
	{
		// del_onClick must be set before the first click; Duplcicate sets one for copies.
		del_onClick(this);
	}
}
