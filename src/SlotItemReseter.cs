using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

public class SlotItemReseter : MonoBehaviour 
{
	public static SlotItemReseter ins;
	[SerializeField] List<Info> infos;

	void Awake() {
		ins = this;
	}

	/// <summary>
	/// Equipped items leave their slots (their defense with them) and go back to the pool before
	/// the data list is rebuilt from infos.
	/// </summary>
	public void ResetSlotItemsByGM(Controllable _ctrl) {
		for (int i = 0; i < _ctrl.slots.Count; i++) {
			SlotItem si = _ctrl.slots[i].si;
			if (si) {
				_ctrl.slots[i].ClearSlotItemInThisSlot(null, Slot.ClearType.ToOther);
				PoolManager.ins.ReturnObjToPool(si.tr);
			}
		}
		// The local pawn's data is the profile's own: the pawn takes a copy, so the loadout is never saved over the profile's items.
		((Pawn)_ctrl).s = ((Pawn)_ctrl).s.Duplicate();
		List<SlotItemS> siSs = _ctrl.GetSiSs();
		siSs.Clear();
		for (int i = 0; i < infos.Count; i++) {
			Info info = infos[i];
			SlotItemS siS = info.si.s.Duplicate();
			siS.owner = _ctrl;
			// The prefab is reloaded by path because duplicated data does not carry it.
			siS.p = Resources.Load<SlotItem>(siS.path);
			siS.l = info.lv;
			ActorStatic.SetQuantity(siS, info.qunatity);
			siS.slot = info.uiSlotIdx;
			ActorStatic.SetBtnIdx(siS, info.btnIdx);
			siSs.Add(siS);
		}
		_ctrl.OnSSetted();
	}

	[System.Serializable]
	public class Info {
		public SlotItem si;
		public int qunatity = 0;
		public int lv = 1;
		/// <summary>
		/// Default values for items not placed in a UI slot or on a button.
		/// </summary>
		public int uiSlotIdx = 1000;
		public int btnIdx = -1;
	}
}
