/*
 * Defines configurable modifiers that change an Actor's stats or give a Thing buffs to cast on
 * use. ApplyTo runs each Option in a list whose thingType is All or equals the target's type.
 * StatMultiply scales a stat's m, StatAdd adds to m, and BuffCast records a BuffType in the
 * Thing's buffsOnUse. Their descriptions compute a level-scaled value for display, and BuffCast
 * describes a level-configured clone of the matching buff.
 */
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.AI;

public abstract class Option : IUpgaradable, ICloneable
{
    protected Option()
    {
    }

    public virtual void Regist(Actor _actor, Actor _owner, int _lv) // called once on starting game
    {
    }

    public virtual void Apply(Actor _to, int _lv) // called whenever state updated
    {
    }

    public virtual void UpdateDescription(Pawn _pawn) // called once if pawn proposed
    {   
    }

    public virtual string GetDescription(Actor _to, int _lv)
    {
        return "no descripion";
    }

    public virtual void ApplyLvAndOption(Actor _owner, int _lv)
    {
    }

    public virtual object Clone()
    {
        return MemberwiseClone();
    }

    /// <summary>
    /// to_ must be a Thing for the cast. Each matching option is applied with a level of 1, and a
    /// null list applies nothing.
    /// </summary>
    public static void ApplyTo(Actor to_, List<Option> opts_)
    {
        var toType = ((Thing)to_).type;
        int lv = 1;
        if (opts_ != null)
        {
            for (int i = 0; i < opts_.Count; i++)
            {
                if (opts_[i].thingType == Thing.Type.All || opts_[i].thingType == toType)
                {
                    Debug.Log("1");
                    opts_[i].Apply(to_, lv);
                }
            }
        }
    }

    public bool isApplySelfOnly;
    public Thing.Type thingType;
    [HideInInspector] public Actor optHolder;
    [HideInInspector] public int optHolderSlotNo;
    public int lv = 1;

    public class StatMultiply : Option
    {
        [SerializeField] private StatType type;
        [SerializeField] private float i;
        [SerializeField] private float f;
        [SerializeField] private int lvInitOffset;
        [SerializeField] private int lvUpInterval = 1;

        public StatMultiply()
        {
        }

        /// <summary>
        /// Uses integer steps, so the value rises only at whole multiples of lvUpInterval. Example:
        /// i 1.1, f 0.05, lvUpInterval 2, lv 5 gives steps 2 and val 1.15, shown as 15% up. The
        /// label is the type name plus the first stat name found among that type's entries.
        /// </summary>
        public override string GetDescription(Actor _to, int _lv)
        {
            int steps = _lv / lvUpInterval;

            float val = i + f * Mathf.Max(0, steps - 1);
            string str = string.Empty;

            switch (thingType)
            {
                case Thing.Type.All:
                    break;
                default:
                    str = JLang.ToStr(_to.uiAd.uiAds.thingTypes.Find(x => x.type == thingType).name) + JLang.Get(" type", " 타입");
                    break;
            }

            var ads = _to.uiAd.uiAds.thingTypes.Find(x => x.type == thingType).uiADSs;
            for (var i = 0; i < ads.Count; i++)
            {
                var result = ads[i].statInfos.Find(x => x.t == type);
                if (result != null)
                {
                    if (str == string.Empty)
                        str += JLang.ToStr(result.name) + " ";
                    else
                        str += " " + JLang.ToStr(result.name) + " ";
                    break;
                }
            }

            if (val - 1 >= 0)
                return str + Mathf.Round((val - 1) * 100 * 100) / 100 + JLang.Get("% up", "% 증가");
            else
                return str + -Mathf.Round((val - 1) * 100 * 100) / 100 + JLang.Get("% down", "% 감소");
        }

        /// <summary>
        /// _to must be a Pawn or a SlotItem, or statss stays null. The multiplier is the base i,
        /// whatever _lv is.
        /// </summary>
        public override void Apply(Actor _to, int _lv)
        {
            List<StatS> statss = null;
            if (_to is Pawn)
                statss = ((Pawn)_to).s.statSs;
            if (_to is SlotItem)
                statss = ((SlotItem)_to).s.statSs;

            var result = statss.Find(x => x.t == type);
            if (result != null)
                result.m *= i;
        }
    }

    public class StatAdd : Option
    {
        [SerializeField] private StatType type;
        [SerializeField] private float i;
        [SerializeField] private float f;
        [SerializeField] private int lvInitOffset;
        [SerializeField] private int lvUpInterval = 1;

        public StatAdd()
        {
        }

        /// <summary>
        /// Same label and level rule as StatMultiply, but shown as a flat amount. Example: i 3, f
        /// 1, lvUpInterval 1, lv 4 gives val 6, shown as +6.
        /// </summary>
        public override string GetDescription(Actor _to, int _lv)
        {
            int steps = _lv / lvUpInterval;

            float val = i + f * Mathf.Max(0, steps - 1);
            string str = string.Empty;

            switch (thingType)
            {
                case Thing.Type.All:
                    break;
                default:
                    str = JLang.ToStr(_to.uiAd.uiAds.thingTypes.Find(x => x.type == thingType).name) + JLang.Get(" type", " 타입");
                    break;
            }

            var ads = _to.uiAd.uiAds.thingTypes.Find(x => x.type == thingType).uiADSs;
            for (var i = 0; i < ads.Count; i++)
            {
                var result = ads[i].statInfos.Find(x => x.t == type);
                if (result != null)
                {
                    if (str == string.Empty)
                        str += JLang.ToStr(result.name) + " ";
                    else
                        str += " " + JLang.ToStr(result.name) + " ";
                    break;
                }
            }

            if (val >= 0)
                return str + " +" + val;
            else
                return str + " -" + -val;
        }

        /// <summary>
        /// Adds the base i to m whatever _lv is. _to must be a Pawn or a SlotItem.
        /// </summary>
        public override void Apply(Actor _to, int _lv)
        {
            List<StatS> statss = null;
            if (_to is Pawn)
                statss = ((Pawn)_to).s.statSs;
            if (_to is SlotItem)
                statss = ((SlotItem)_to).s.statSs;

            var result = statss.Find(x => x.t == type);
            if (result != null)
                result.m += i;
        }
    }

    public class BuffCast : Option
    {
        [SerializeField] private BuffType type;

        public BuffCast()
        {
        }
        public override void Apply(Actor _to, int _lv)
        {
            if (_to is Thing)
            {
                var to = (Thing) _to;

                // The Contains check keeps each BuffType listed at most once, even if Apply runs
                // repeatedly.
                if (!to.buffsOnUse.Contains(type))
                    to.buffsOnUse.Add(type);
            }
        }

        public override string GetDescription(Actor _to, int _lv)
        {
            // Configures a clone at grade multiplier 1 and the given level, so the entry in
            // GameInfo.ins.buffs keeps its values.
            var buff = (Buff)GameInfo.ins.buffs.Find(x => x.type == type).Clone();
            buff.ApplyGradeAndLv(1, _lv);
            return buff.GetDescription(_to.uiAd);
        }
    }
}
