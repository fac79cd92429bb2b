/*
 * One row of a slot list. Init binds a Slot and a UiSlot index and sets the title from the slot
 * type's info, then UpdateUi shows the equipped item or an empty label, plus the tier cap.
 */
using UnityEngine;
using UnityEngine.UI;

public class UiSlotLi : MonoBehaviour {
    public Text txt_title;
    public Text txt_maxLv;
    public Text txt_tpye;
    public UiSlotItem p_uiSlotItem;
    [HideInInspector]
    public Slot slot;
    [HideInInspector]
    public UiSlot uiSlot;

    void Awake () {
        uiSlot = GetComponentInChildren<UiSlot>();
    }
    
    public void Init(int _idx, Slot _slot){
        slot = _slot;
        uiSlot.uiSlotIdx = _idx;
        txt_title.text = JLang.ToStr(SlotItemManagerStatic.GetInfo(slot.type).name);
        UpdateUi();
    }

    public void UpdateUi() {
        if(slot.si) {
            txt_tpye.text = JLang.ToStr(slot.si.fullName) + JLang.Get(" equiped", " 장착중");
        }
        else {
            txt_tpye.text = JLang.Get("Empty", "비어있음");      
        }

        // A cap of zero or less hides the tier text; a cap of 3 shows the localized label followed
        // by ". 3".
        if(slot.maxLv <= 0) {
            txt_maxLv.text = string.Empty;
        }
        else {
            txt_maxLv.text = JLang.Get("Max tier", "최대티어") + ". " + slot.maxLv;
        }
    }


}
