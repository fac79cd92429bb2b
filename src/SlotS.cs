/*
 * A Slot holds at most one SlotItem for a controller and keeps the controller's totalDefense in
 * step with it. SetSlotItemInThisSlot first searches all of ctrl's slots for an item already built
 * from the same state. If it finds one, it moves that item here; otherwise it takes a pooled
 * instance of the state's prefab, places it and initialises it. ClearSlotItemInThisSlot removes
 * the defense and empties the slot. The extensions move or swap items, setting both sides of the
 * slot-item link and hiding the item objects.
 */
using JetBrains.Annotations;
using System;
using UnityEngine;

public static class SlotStatic
{
    public static bool HasFlag(this Slot.Type _slotType, Slot.Type _type)
    {
        // The enum values are sequential, not bits, so a type holds only itself.
        return _slotType == _type;

    }

    public static void MoveTo(this SlotItem _slotItem, Slot _to)
    {
        // Links item and slot both ways and hides the item; unlike Swap it does not attach the
        // item to the slot's transform.
        _slotItem.slot = _to;
        _to.si = _slotItem;
        _slotItem.gameObject.SetActive(false);
    }
    public static void Swap(this SlotItem _slotItemA, SlotItem _slotItemB)
    {
        // Both old slots are read before anything is assigned, because each link is overwritten
        // below.
        Slot slotA = _slotItemA.slot;

        Slot slotB = _slotItemB.slot;

        _slotItemA.slot = slotB;
        slotB.si = _slotItemA;
        // Each item is attached under the other slot's transform with zero position and rotation
        // and unit scale.
        _slotItemA.gameObject.AttachTo(slotB.tr, Vector3.zero, Vector3.zero, Vector3.one);
        _slotItemA.gameObject.SetActive(false);

        _slotItemB.slot = slotA;
        slotA.si = _slotItemB;
        _slotItemB.gameObject.AttachTo(slotA.tr, Vector3.zero, Vector3.zero, Vector3.one);
        _slotItemB.gameObject.SetActive(false);
    }
}

[Serializable]
public class Slot
{
    public enum Type
    {
        ActiveSkill,
        PassiveSkill,
        Consumable,
        Ammo,
        Utility,
        WeaponA,
        WeaponB,
        HandR,
        HandL,   
        Amor,
        Accesary,        
        
        HumanMelee,
        Pistol,

    }
    public enum ClearType
    {
        ToInventory,
        ToOther,
        Dump
    }



    public Type type;

    [HideInInspector] public int maxLv;

    [HideInInspector] public Controllable ctrl;
    [HideInInspector] public Transform tr;
    [HideInInspector] public UiShortCutBtn shortCutBtn;


    //SlotItem (s) in slot
    public SlotItem si;

    public SlotItem SetSlotItemInThisSlot(Controllable _ctrl, SlotItemS _siS, Action _actOnComplete = null)
    {
        ctrl = _ctrl;
        SlotItem prevEqippedSi=null;
        Slot prevSlot = null;
        // States are compared by reference, so only the same SlotItemS object counts; if several
        // slots match, the last one wins.
        for (int i = 0; i < ctrl.slots.Count; i++)
        {
            if (ctrl.slots[i].si != null)
            {
                if (ctrl.slots[i].si.s == _siS)
                {
                    prevEqippedSi = ctrl.slots[i].si;
                    prevSlot = ctrl.slots[i];
                }
            }            
        }

        if (prevEqippedSi == null)
        {
            si = CreateSlotItemInThisSlot(_siS);            
        }
        else
        {
            // The reused item leaves the slot it was in and moves to this one.
            prevSlot.si = null;
            si = prevEqippedSi;
            si.slot = this;
        }

        // A state with no defense stat leaves totalDefense unchanged.
        StatS defS = StatStatic.Get(_siS.statSs, StatType.Defense);
        if (defS != null && prevEqippedSi == null)
        {
            // Defense is added when the item is spawned into a slot (a reused item's is already
            // counted), so each set of a new item must be matched by one clear.
            _ctrl.totalDefense += defS.c;
            Debug.Log(_ctrl.totalDefense);
        }
        return si;
    }



    public void ClearSlotItemInThisSlot(Action _actOnComplete, ClearType _clearType)
    {

        // Unity's object test treats a destroyed item as an empty slot too.
        if (!si)
        {
            return;
        }

        StatS defS = StatStatic.Get(si.s.statSs, StatType.Defense);
        if (defS != null)
        {
            // For example, totalDefense 25 with an item of defense 10 drops to 15.
            ctrl.totalDefense -= defS.c;
            Debug.Log(ctrl.totalDefense);
        }
        si = null;
    }

    SlotItem CreateSlotItemInThisSlot(SlotItemS _siS)
    {
        // Needs _siS.p to be loaded already; the pooled object spawns at the origin with no
        // rotation.
        SlotItem slotItem = PoolManager.ins.GetObjectFromPool(_siS.p.transform, Vector3.zero, Quaternion.identity).GetComponent<SlotItem>();
        slotItem.s = _siS;

        // MoveTo runs first so the item is hidden and linked to this slot before InitInstance sets
        // s again and points the state back at the item.
        slotItem.MoveTo(this);

        slotItem.InitInstance(ctrl, _siS);
        return slotItem;
    }
}
