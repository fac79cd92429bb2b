/*
 * Defines timed or lasting effects that are placed on a Controllable. Instances are cloned with
 * Clone, configured for a grade and level by ApplyGradeAndLv, and then attached by Apply.
 * StatValChangeOnPeriod runs a per-frame coroutine that changes a stat or deals damage once per
 * interval until its count runs out. MultiplyStat scales or offsets a stat, and Cancle undoes that
 * change either on a timer or when called from outside. ShowUiMark shows a mark on a target for a
 * fixed time. Active buffs are tracked in the target's buffs list.
 */
using System;
using System.Collections;
using ExitGames.Client.Photon;
using Sirenix.OdinInspector;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public abstract class Buff : ICloneable
{
    protected Buff()
    {
    }

    public virtual void ApplyGradeAndLv(float _grMultiply, float _lv)
    {
    }

    public virtual Buff Apply(PhotonPlayer _from, Controllable _to, int _lv)
    {
        return this;
    }

    public virtual Buff Apply(PhotonPlayer _from, Controllable _to, Controllable _target, int _lv)
    {
        return this;
    }

    public virtual string GetDescription(UiActorDescription _uiAd)
    {
        return string.Empty;
    }

    public virtual void Cancle()
    {
    }

    /// <summary>
    /// MemberwiseClone is shallow, so reference fields such as name, spr_icon, p_effect, icon and
    /// cor are shared with the source, while value fields are copied.
    /// Option.BuffCast.GetDescription clones an entry of GameInfo.ins.buffs before calling
    /// ApplyGradeAndLv so that the shared entry is not changed.
    /// </summary>
    public object Clone()
    {
        return MemberwiseClone();
    }

    public BuffType type;
    public JLang.Data name;
    public Sprite spr_icon; // ui표시용 이미지
    public Transform p_effect; // preefab effect
    public Color color;
    /// <summary>
    /// Handle of the coroutine started on the target. MultiplyStat.Cancle uses it to stop the
    /// timer.
    /// </summary>
    public Coroutine cor;

    /// <summary>
    /// Set by StatValChangeOnPeriod.Apply only when the target is local, so it stays null on other
    /// targets.
    /// </summary>
    [HideInInspector] public UiBuffIcon icon;

    public class StatValChange : Buff
    {
        [SerializeField] private float delV;
        public StatType statType; // target

        public StatValChange()
        {
        }

        
        public override Buff Apply(PhotonPlayer _from, Controllable _to, int _lv)
        {
            return this;
        }
    }

    public class StatValChangeOnPeriod : Buff
    {
        public StatType statType; // target
        [HideInInspector] public float delV;
        [HideInInspector] public float interval;
        [HideInInspector] public float lCnt;

        [SerializeField, FoldoutGroup("delV")]
        private float delV_i;
        [SerializeField, FoldoutGroup("delV")]
        private float delV_lvUpInterval = 1;
        [SerializeField, FoldoutGroup("delV")]
        private float devV_f;
        [SerializeField, FoldoutGroup("delV")]
        private float delV_lvInitOffset;

        [SerializeField, FoldoutGroup("interval")]
        private float interval_i;
        [SerializeField, FoldoutGroup("interval")]
        private float interval_lvUpInterval = 1;
        [SerializeField, FoldoutGroup("interval")]
        private float interval_f;
        [SerializeField, FoldoutGroup("interval")]
        private float interval_lvInitOffset;

        [SerializeField, FoldoutGroup("lCnt")]
        private float lCnt_i;
        [SerializeField, FoldoutGroup("lCnt")]
        private float lCnt_lvUpInterval = 1;
        [SerializeField, FoldoutGroup("lCnt")]
        private float lCnt_f;
        [SerializeField, FoldoutGroup("lCnt")]
        private float lCnt_lvInitOffset;

        public StatValChangeOnPeriod()
        {
        }

        /// <summary>
        /// Each of the three values follows base + growth * grade * (t - 1), where t = max(1, (lv -
        /// offset + interval) / interval). The division is done in floats, so t grows smoothly and
        /// not in steps. Example: delV_i 2, devV_f 1, grade 1.5, lv 5, offset 0, interval 2 gives t
        /// = 3.5 and delV = 2 + 1.5 * 2.5 = 5.75. Any level at or below the offset gives t = 1,
        /// which yields the base value.
        /// </summary>
        public override void ApplyGradeAndLv(float _grMultiply, float _lv)
        {
            var t = Math.Max(1, ((_lv - delV_lvInitOffset) + delV_lvUpInterval) / delV_lvUpInterval);
            delV = delV_i + devV_f * _grMultiply * (t - 1);
            t = Math.Max(1, ((_lv - interval_lvInitOffset) + interval_lvUpInterval) / interval_lvUpInterval);
            interval = interval_i + interval_f * _grMultiply * (t - 1);
            t = Math.Max(1, ((_lv - lCnt_lvInitOffset) + lCnt_lvUpInterval) / lCnt_lvUpInterval);
            lCnt = lCnt_i + lCnt_f * _grMultiply * (t - 1);
        }
            
        public override Buff Apply(PhotonPlayer _from, Controllable _to, int _lv)
        {
            // Time passed to the UI icon. With interval 1 and lCnt 5 it is 4 seconds.
            var remainT = interval * (lCnt - 1);

            // Only one StatValChangeOnPeriod per BuffType is kept on a target. A match is
            // refreshed instead of stacking a second coroutine.
            var sameTypeBuff = _to.buffs
                .Find(x => x is StatValChangeOnPeriod && x.type == type);
            if (sameTypeBuff != null) // update application duration
            {
                var sameTypeBuff_valChangeOnPeriod = (StatValChangeOnPeriod) sameTypeBuff;
                // The running coroutine loops while lCnt > 0, so overwriting lCnt restarts its
                // count. Its partial tick timer is not reset. The new clone (this) is dropped, and
                // the existing instance is returned.
                sameTypeBuff_valChangeOnPeriod.delV = delV;
                sameTypeBuff_valChangeOnPeriod.interval = interval;
                sameTypeBuff_valChangeOnPeriod.lCnt = lCnt;

                // ui update
                if (_to.isLocal) 
                    sameTypeBuff.icon.UpdateUi(remainT);

                return sameTypeBuff;
            }

            // add ui buff icon
            if (_to.isLocal)
                icon = UiBuffManager.ins.AddBuffIcon(this, remainT);

            // The coroutine runs on the target's MonoBehaviour, so Unity stops it if that object
            // is destroyed or deactivated.
            cor = _to.StartCoroutine(IEnum_applyTo(_to));
            _to.buffs.Add(this);
            return this;
        }

        
        /// <summary>
        /// Spawns the effect, then adds deltaTime every frame. Each time the accumulated time
        /// passes interval, it spends one count and applies one tick. When the count is spent, it
        /// returns the effect to the pool, removes the icon and unregisters the buff.
        /// </summary>
        IEnumerator IEnum_applyTo(Controllable _to)
        {
            Transform effectTr = null;
            Transform initEffectTrRoot = null;
            if (p_effect != null)
            {
                // add sfx
                effectTr = PoolManager.ins.GetObjectFromPool(p_effect, _to.tr.position + _to.centerOffset, _to.tr.rotation);
                // The pooled object's original parent is remembered and restored when it goes back
                // to the pool. Meanwhile it is parented to the target so it follows the target.
                initEffectTrRoot = effectTr.parent;
                effectTr.SetParent(_to.tr);
            }

            // The cast requires _to to be a Pawn. Any other Controllable throws
            // InvalidCastException.
            var targetStatS = StatStatic.Get(((Pawn)_to).s.statSs, statType);
            // A negative change to Hp is routed through OnHit as damage instead of editing the
            // stat directly.
            var isDmgBuff = targetStatS.t == StatType.Hp && delV < 0;

            float t = 0;
            while (lCnt > 0)
            {
                t += Time.deltaTime;
                // The comparison is strict and t resets to 0, which drops any overshoot. Example:
                // with interval 1 and frames of 0.3 s, t reaches 1.2 on the fourth frame, a tick
                // fires, and counting restarts at 0.
                if (t > interval)
                {
                    t = 0;
                    lCnt -= 1;

                    // lCnt is decremented on every client, which keeps timing aligned. The stat
                    // change or damage is made only where the PhotonView is owned locally.
                    if (_to.pView.isMine)
                    {
                        if(_to.isLocal)
                            UiControl.ins.ApplyBuffEffect(color, 0.5f);

                        if (isDmgBuff)
                        {
                            // Damage is the positive magnitude of delV. For example, delV -3 gives
                            // 3 damage of type Debuff.
                            var dmgInfo = new DmgInfo() {dmg = -delV, offensePoint = 100000, dmgType = DmgType.Debuff};
                            _to.OnHit(dmgInfo);
                        }
                        else
                        {
                            // Changes accumulate on c each tick and are not undone when the loop
                            // ends.
                            targetStatS.c += delV;
                        }
                    }

                }

                yield return null;
            }

            if (effectTr)
            {
                PoolManager.ins.ReturnObjToPool(effectTr);
                effectTr.SetParent(initEffectTrRoot);
            }
            UiBuffManager.ins.RemoveUiBuffIcon(icon);
            // Unregistering lets a later Apply of the same type start a new coroutine instead of
            // refreshing this one.
            _to.buffs.Remove(this);
        }

        /// <summary>
        /// Reports the totals over the whole run. With interval 2, lCnt 3 and delV -4 it gives 12
        /// down over 6.0 sec. The sign picks up or down wording, and the magnitude is printed.
        /// </summary>
        public override string GetDescription(UiActorDescription _uiAd)
        {
            var totalInterval = interval * lCnt;
            var totalDelV = lCnt * delV;

            var sInfo = _uiAd.statInfos.Find(x => x.t == statType);
            if (totalDelV >= 0)
            {
                var koText = JLang.ToStr(name) + " - " + sInfo.name.ko + "(을)를 " + totalInterval.ToString("0.0") + "초 동안 " + totalDelV.ToString("0.0") + " 증가";
                var enText = JLang.ToStr(name) + " - " + sInfo.name.en + totalDelV.ToString("0.0") + " up for " + totalInterval.ToString("0.0") + "sec.";
                return JLang.Get(enText, koText);
            }
            else
            {
                var koText = JLang.ToStr(name) + " - " + sInfo.name.ko + "(을)를 " + totalInterval.ToString("0.0") + "초 동안 " + (-totalDelV).ToString("0.0") + " 감소";
                var enText = JLang.ToStr(name) + " - " + sInfo.name.en + (-totalDelV).ToString("0.0") + " down for " + totalInterval.ToString("0.0") + "sec.";
                return JLang.Get(enText, koText);
            }
        }
    }

    public class MultiplyStat : Buff
    {
        public enum Type
        {
            Multiply,
            Change
        }

        /// <summary>
        /// Multiply scales c by val, and Change adds val to c. Cancle applies the inverse of the
        /// same operation.
        /// </summary>
        [SerializeField] private Type type0;
        public StatType statType;
        public float val = 1.05f;
        public float duration = 3; // second
        /// <summary>
        /// Cached by Apply so that Cancle can reverse the change later.
        /// </summary>
        private StatS targetStatS;
        private Controllable to;
        /// <summary>
        /// When true, no timer runs and the buff lasts until Cancle is called from elsewhere. When
        /// false, IEnum_apply cancels it after duration.
        /// </summary>
        [SerializeField] private bool isCancleManually = true;

        public MultiplyStat()
        {
        }

        /// <summary>
        /// Stops the timer if one runs, reverses the stat change and unregisters the buff. The
        /// reversal restores the prior value only if c was not changed in between. Example: 10 *
        /// 1.05 = 10.5, then 10.5 / 1.05 = 10. It relies on Apply having set to and targetStatS.
        /// </summary>
        public override void Cancle()
        {
            if (cor != null)
                to.StopCoroutine(cor);

            switch (type0)
            {
                case Type.Multiply:
                    targetStatS.c /= val;
                    break;
                case Type.Change:
                    targetStatS.c -= val;
                    break;
            }
            to.buffs.Remove(this);
        }

        public override Buff Apply(PhotonPlayer _from, Controllable _to, int _lv)
        {
            to = _to;
            // If the Pawn has no stat of statType, nothing is changed or registered and Apply
            // returns null.
            targetStatS = ((Pawn)_to).s.statSs.Find(x => x.t == statType);

            if (targetStatS != null)
            {
                switch (type0)
                {
                    case Type.Multiply:
                        targetStatS.c *= val;
                        break;
                    case Type.Change:
                        targetStatS.c += val;
                        break;
                }

                _to.buffs.Add(this);
                if (!isCancleManually)
                    cor = _to.StartCoroutine(IEnum_apply(_to));

                return this;
            }

            return null;
        }

        /// <summary>
        /// Waits duration seconds and then reverses the buff through Cancle.
        /// </summary>
        IEnumerator IEnum_apply(Controllable _to)
        {
            yield return new WaitForSeconds(duration);
            Cancle();
        }
    }
    
    public class Stun : Buff
    {
        public float duration = 3; // second

        public Stun()
        {
        }

        public override Buff Apply(PhotonPlayer _from, Controllable _to, int _lv)
        {
            return this;
        }
    }

    public class ShowUiMark : Buff
    {
        public ShowUiMark()
        {
        }
        
        /// <summary>
        /// Uses the overload with a separate target. The mark is placed on _target, but the
        /// coroutine that removes it runs on _to.
        /// </summary>
        public override Buff Apply(PhotonPlayer _from, Controllable _to, Controllable _target, int _lv)
        {
            _to.StartCoroutine(IEnum_apply(_to,_target,_lv));
            return this;
        }

        IEnumerator IEnum_apply(Controllable _to, Controllable _target, int _lv)
        {
            var uiMark_ = UiMarkManager.ins.AddUiMark(_target.uiMarkCtrl, UiMark.Type.EnemyTarget, false);
            // The mark stays for a fixed 60 seconds regardless of _lv.
            yield return new WaitForSeconds(60);
            UiMarkManager.ins.RemoveUiMark(uiMark_);
        }
    }
}
