/*
 * One drop target that records its owner, bound slot and list, and passes any card dropped on it
 * to UiPlayer.ins.Transact.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UiSlot : MonoBehaviour, IDropHandler
{
	public int uiSlotIdx;
	public Transform uiSlotItemRoot;

	[HideInInspector]public ITransactable owner;
	[HideInInspector]public UiSlotLi uiSlotLi;
	[HideInInspector]public Slot slot;


	/// <summary>
	/// Rebuilt from the children on every read, so each access searches the hierarchy and allocates
	/// a new list.
	/// </summary>
	protected List<UiSlotItem> usis { get { return GetComponentsInChildren<UiSlotItem>().ToList(); } }

	public void
	Awake()
	{
		// Without an assigned root, cards attach under this object.
		if (!uiSlotItemRoot)
		{
			uiSlotItemRoot = this.transform;
		}
	}

	public void
	Init(ITransactable _slotOwner, Slot _slot, UiSlotLi _uiSlotLi = null)
	{
		slot = _slot;
		uiSlotLi = _uiSlotLi;
		owner = _slotOwner;
	}

	public void
	OnDrop(PointerEventData eventData)
	{
		if (eventData.selectedObject == null)
		{
			return;
		}
		// The selected object is expected to carry a UiSlotItem.
		var draggedUsi = eventData.selectedObject.GetComponent<UiSlotItem>();
		UiPlayer.ins.Transact(this, draggedUsi);
	}
}
