/*
 * Thing is a slot item with a category, a stack flag, a button index and a working state. Awake
 * caches the Condition stat from the saved stats. Use applies the buffs named in buffsOnUse to the
 * item's owner: each one is looked up by type in the game's buff list, cloned, scaled by the item
 * and skin levels, and applied. Hold starts a coroutine by name, so a method called IEnum_hold
 * must exist on the runtime component.
 */
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using UnityEngine;

public class Thing : SlotItem
{
    public enum InstallType { None, GroundInstall, WallInstall }
    public enum Type
    {
        Vulcan, Missile, Spread, AmorPiercing, Hand,
        Pistol, AutomaticRifle, ManualRifle, SniperRifle, OneHandWeapon, Squirt, GLauncher, Grenade,
        Melee, Knife, Flash, Rpg, Bow, CrossBow, 
        FpsFist, FpsMelee, FpsKnife, FpsThrow,
        Ammo,
        Money, RawMaterial, GroundInstall, WallInstall,
        Food, Liquid, Container,       
        Arrow, Hammer,
        All, None
    }
    /// <summary>
    /// Ready is the default value, so a fresh Thing starts Ready.
    /// </summary>
    public enum State { Ready, Crafting, Installing, PauseInstalling }
    [Serializable]
    public class SurvivalStat
    {
        public bool canUseAsFuel;

        public float craftDuration;
        public float installDuration;
        public float fireTime = 3;     
        public float liquidCapa;
        public List<SlotItemS> tools;
        public List<SlotItemS> rawMaterials;
        public List<SlotItemS> burned;
        public List<SlotItemS> requiredSkills;
        public List<StatS> requiredStats;
    }
    [Serializable]
    public class InitDataPickup
    {
        public float mass;
    }
    [FoldoutGroup("Thing")]
    public bool canStack;
    [FoldoutGroup("Thing")]
    public int btnIndex;
    [FoldoutGroup("Thing")]
    public Type type;
    [HideInInspector]
    public State state;
    protected StatS con;
    protected override void Awake()
    {
        base.Awake();
        // base.Awake runs first, so s is set up before the Condition stat is read from it.
        con = StatStatic.Get(s.statSs, StatType.Condition);
    }
    public override SlotItem Use(Controllable _ctrl, bool _isOn, Actor _to = null, int _idx = 0)
    {
        if (buffsOnUse != null)
        {
            for (int i = 0; i < buffsOnUse.Count; i++)
            {
                // Find returns null when no buff has that type, and then Clone throws. The buff is
                // scaled and applied on the clone that Clone returns, not on the list entry.
                var buff = (Buff)GameInfo.ins.buffs.Find(x => x.type == buffsOnUse[i]).Clone();
                buff.ApplyGradeAndLv(s.l, s.skinS.l);
                // The owner is cast explicitly, so an owner that is not a Controllable throws
                // InvalidCastException.
                var ctr = (Controllable)s.owner;
                buff.Apply(ctr.pView.owner, ctr, s.l);
            }
        }
        return this;
    }
    public virtual void Hold()
    {
        StartCoroutine("IEnum_hold");
    }
    public virtual void OnAppliedAtBtn(Controllable _ctrl, int _btnIdx) { }
    public virtual void OnClearedFromBtn(Controllable _ctrl) { }
}
