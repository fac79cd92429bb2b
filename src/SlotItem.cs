/*
 * Base class for items that sit in slots. It binds to its saved state and controller, offers empty
 * hooks for use, equip and removal, and prices from the state's price stat.
 */
using JetBrains.Annotations;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;



public class SlotItem : Actor, ITradable
{
    [FoldoutGroup("SlotItem")] public int priority;
    [FoldoutGroup("SlotItem")] public Slot.Type slotType;

    [FoldoutGroup("SlotItem")] public List<StatR> statRs;

    [FoldoutGroup("SlotItem")] public SlotItemS s;

    [HideInInspector] public UiShortCutBtn shortCutBtn;

    [HideInInspector] public Slot slot;
    [FoldoutGroup("SlotItem")] public Requirement requirement;

    [FoldoutGroup("SlotItem")] public bool canDragUSI = true;


    [FoldoutGroup("SlotItem")] public bool canUpgrade = true;

    [FoldoutGroup("SlotItem")] public int packUnit = 1;



    [FoldoutGroup("SlotItem")] public List<BuffType> buffsOnUse;


    public virtual void SetS(Actor _owner, SlotItemS _s, SkinS _skinS)
    {

    }

    /// <summary>
    /// Links both ways: the state points back to this instance and records the controller as its
    /// owner; Slot calls this after placing a new pooled item.
    /// </summary>
    public virtual SlotItem InitInstance(Controllable _ctrl, SlotItemS _s)
    {
        s = _s;

        s.ins = this;
        s.owner = _ctrl;

        return this;
    }

    public virtual SlotItem Use(Controllable _ctrl, bool _isOn, Actor _to = null, int _idx = 0)
    {

        return this;
    }

    public virtual void CancleUse()
    {

    }

    public virtual float GetChanceToUpgradeSuccess(int lv)
    {
        return JMethod.GetGeometricSequence(0.90f, 0.50f, lv);
    }

    public virtual void OnPossessBy(Pawn _pawn) { }

    public virtual void OnEquiepedBy(Pawn _pawn)
    {

    }

    public virtual void OnRemovedFromSlot()
    {
    }
    public virtual void SetShortcutBtn(UiShortCutBtn _shortCutBtn)
    {
        shortCutBtn = _shortCutBtn;
    }


    public virtual float GetBuyPrice(int lv)
    {
        return s.price.c;
    }
    /// <summary>
    /// The buy price is the price stat's c value and the sale returns 70% of it, so an item bought
    /// for 100 sells for 70.
    /// </summary>
    public virtual float GetSellPrice(int lv)
    {
        return s.price.c * 0.7f;
    }
}
