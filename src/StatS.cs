/*
 * Builds a holder's stat values from a list of per-type rules. CreateOrUpdateStatSs walks the
 * rules in order, reusing any matching StatS from the previous list and creating the rest. It then
 * applies skin multipliers and skin level, computes m, and applies options from the skin and from
 * the global holder. Finally it copies m into c. StatR turns a base level into a stat level and a
 * value. The two Get overloads look up an entry by type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Sirenix.OdinInspector;

[Serializable]
public class StatS : ICloneable
{
    public StatType t;
    public float c;
    [HideInInspector]public float i;
    [HideInInspector]public float m;

    /// <summary>
    /// Level fed with i and the rule's f when m is computed.
    /// </summary>
    public int l = 1;

    /// <summary>
    /// 하드코딩 제거 하면서 어쩔 수 없이 사용
    /// </summary>
    [NonSerialized]
    public StatR r;

    public object Clone()
    {
        return this.MemberwiseClone();
    }
}

[Serializable]
public class StatR : ICloneable
{
    public StatType t;
    public float i;
    public float f;

    public int lvInitOffset = 0;
    public int lvUpInterval = 1;

    public object Clone()
    {
        return this.MemberwiseClone();
    }

    /// <summary>
    /// Float division, then clamped to [1, _baseLv] and rounded. For base level 10, offset 0 and
    /// interval 2, (10 + 1) / 2 = 5.5, which rounds to 6. With offset 3 the result is 8 / 2 = 4.
    /// </summary>
    public float GetLv(float _baseLv)
    {
        return Mathf.RoundToInt(Mathf.Clamp((_baseLv - this.lvInitOffset + 1) / this.lvUpInterval, 1, _baseLv));
    }

    /// <summary>
    /// Linear in level: i = 10, multiplier 1.5, f = 2 and level 4 give 15 + 2 × 3 = 21.
    /// </summary>
    public float GetM(float _lv, float _initMulti)
    {
        float initVal = (this.i * _initMulti);
        return initVal + (this.f * (_lv - 1));
    }
}

public static class StatStatic
{
    /// <summary>
    /// 최초 생성시에는 _statHolder 이 사용되지 못하므로, null 로 둔다
    /// </summary>
    public static List<StatS> CreateOrUpdateStatSs(this List<StatS> _statSs, Actor _statHolder, Controllable _globalOptsHolder, int _lv, List<StatR> _statRs, SkinS _skinS)
    {
        List<StatS> statSsTemp = new List<StatS>();
        List<bool> isReused = new List<bool>();

        // The holder points at the new list before it is filled, so option calls below already see
        // it.
        if (_statHolder is Pawn)
        {
            ((Pawn)_statHolder).s.statSs = statSsTemp;
        }
        if (_statHolder is SlotItem)
        {
            ((SlotItem)_statHolder).s.statSs = statSsTemp;
        }

        // A null previous list is treated as empty, so every stat is created fresh.
        if (_statSs == null)
        {
            _statSs = new List<StatS>();
        }
        for (int i = 0; i < _statRs.Count; i++)
        {
            var sr = _statRs[i];
            // Find returns the first match, so two rules of the same type would reuse the same
            // object twice.
            var stattemp = _statSs.Find(x => x.t == _statRs[i].t);
            if (stattemp == null)
            {
                stattemp = new StatS();
                stattemp.t = _statRs[i].t;

                isReused.Add(false);
            }
            else
            {
                isReused.Add(true);
            }

            // Level comes from the rule, and m starts equal to the rule's initial value.
            stattemp.l = (int)sr.GetLv(_lv);
            stattemp.r = sr;
            stattemp.i = sr.i;
            stattemp.m = sr.i;

            statSsTemp.Add(stattemp);
        }

        if (_skinS != null)
        {
            var skin = Resources.Load<Skin>("Skin/" + _skinS.na);
            if (skin != null)//스킨 적용할땐 속도 곱연산
            {
                var grd = _skinS.gr;
                // Only stats that have a rule are scaled, and their level becomes the skin's
                // level. Example: i = 10 and multi[2] = 1.2 at grade 2 give i = 12.
                if (grd >= 0)
                {
                    var lv = _skinS.l;
                    for (int i = 0; i < skin.statMultis.Count; i++)
                    {
                        var smulti = skin.statMultis[i];
                        var statR = Get(_statRs, smulti.type);
                        if (statR != null)
                        {
                            var statTemp = Get(statSsTemp, smulti.type);
                            statTemp.i *= smulti.multi[grd];
                            statTemp.l = lv;
                        }
                    }
                }
            }
        }

        for (int i = 0; i < statSsTemp.Count; i++)
        {
            var statss = statSsTemp[i];
            // Recomputed from the possibly scaled i, the rule's f and the final level.
            statss.m = JMethod.GetArithmeticSequence(statss.i, statss.r.f, statss.l);
        }


        //장착된 무구 옵션 적용
        Thing.Type statHolderThingType_ = Thing.Type.All;
        if (_statHolder is Thing)
        {
            statHolderThingType_ = ((Thing)_statHolder).type;
        }
        if (_skinS != null)
        {
            Skin skin_ = GameInfo.GetSkinPrefab(_skinS.na);
            // Keeps the options at indices below the skin grade: grade 2 keeps options[0] and
            // options[1].
            List<Option> optsApplied = skin_.options.FindAll(x => skin_.options.IndexOf(x) < _skinS.gr);
            // The global holder's list names a pawn's options by its skin and a thing's by its live instance.
            Actor optsHolder_ = _statHolder is Thing ? (Actor)((Thing)_statHolder).s.ins : skin_;

            for (int i = 0; i < optsApplied.Count; i++)
            {
                var opt = optsApplied[i];
                // Self-only options apply at the holder's level regardless of thing type.
                if (opt.isApplySelfOnly)
                {
                    opt.Apply(_statHolder, _lv);
                }
                else
                {
                    // Options of the holder's own type come from the global holder's list below when it
                    // carries this holder's options (its skin's and the things equipped when it was set);
                    // else they apply here.
                    if (_globalOptsHolder && opt.thingType == statHolderThingType_ && optsHolder_ && _globalOptsHolder.opts_applied.Exists(x => x.optHolder == optsHolder_))
                    {
                        continue;
                    }

                    // Things take the options matching their own type; pawns take only those
                    // marked All.
                    if (_statHolder is Thing)
                    {
                        if (opt.thingType == ((Thing)_statHolder).type)
                        {
                            opt.Apply(_statHolder, _lv);
                        }
                    }
                    else if (_statHolder is Pawn)
                    {
                        if (opt.thingType == Thing.Type.All)
                        {
                            opt.Apply(_statHolder, _lv);
                        }
                    }
                }
            }
        }

        //캐릭터 등급이 받는 옵션 적용
        if (_globalOptsHolder)
        {
            List<Option> optsApplied = null;
            var sLoc = -1000;
            if (_statHolder is Thing)
            {
                sLoc = ((Thing)_statHolder).s.slot;
            }

            // Non-Thing holders match options typed All. Each option applies at its own lv.
            optsApplied = _globalOptsHolder.opts_applied.FindAll(x => x.thingType == statHolderThingType_);

            for (int i = 0; i < optsApplied.Count; i++)
            {
                optsApplied[i].Apply(_statHolder, optsApplied[i].lv);
            }
        }

        for (int i = 0; i < statSsTemp.Count; i++)
        {
            // c takes m's value as it stands after all option passes.
            statSsTemp[i].c = statSsTemp[i].m;
        }

        return statSsTemp;
    } 

    /// <summary>
    /// A null list yields null; otherwise the result is the first entry of that type, or null if
    /// none exists.
    /// </summary>
    public static StatS Get(this List<StatS> _stats, StatType _type)
    {
        if (_stats != null)
        {
            return _stats.Find(x => x.t == _type);
        }
        return null;
    }

    public static StatR Get(this List<StatR> _statRs, StatType _type)
    {
        if (_statRs != null)
        {
            return _statRs.Find(x => x.t == _type);
        }
        return null;
    }
}
