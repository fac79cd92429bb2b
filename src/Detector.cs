/*
 * Base for target searches run as coroutines on the caller MonoBehaviour. ToggleUpdate starts a
 * loop that calls TryFindTarget every updateInterval seconds until it is switched off.
 * IEnum_checkTargetValidity loops CheckTargetValidity while target is set; both hooks are empty
 * here for subclasses. GetTargetInCtrls is a static pick among Controllables by distance or by
 * lowest hp.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public abstract class Detector
{
    public enum Mode
    {
        ClosestInExposedCtrls,
        LowHpInExposedCtrls
    }

    [HideInInspector] public Actor target;
    [SerializeField] protected float updateInterval = 1f;
    [SerializeField] protected LayerMask lMask;
    [SerializeField] protected float t_detecionLost = 3f;
    [SerializeField] protected Transform tr;
    [SerializeField] protected MonoBehaviour caller;
    [SerializeField] protected UnityEvent<Actor> e_detected;
    [SerializeField] protected UnityEvent<Actor> e_detectionLost;
    protected Coroutine routine;
    protected Actor lastDetectedActor;
    protected float t0_detecionLost;
    public bool isOnUpdateTryFindTarget;
    WaitForSeconds wait;


    public virtual void ToggleUpdate(bool _isOn)
    {
        if (_isOn)
        {
            // The wait is rebuilt on each switch-on, so an interval change applies from then;
            // IEnum_checkTargetValidity shares it and yields null, one frame, if it runs before
            // this is set.
            wait = new WaitForSeconds(updateInterval);
            // Stopping any earlier routine first keeps a single search loop running after repeated
            // switch-ons.
            if (routine != null)
            {
                caller.StopCoroutine(routine);
            }
                
            routine = caller.StartCoroutine(IEnum_tryFindTarget());
        }
        else
        {
            // The flag is cleared as well as the routine stopped, so it reads false whenever
            // updates are off.
            isOnUpdateTryFindTarget = false;
            if (routine != null)
            {
                caller.StopCoroutine(routine);
            }
        }
    }

    /// <summary>
    /// This will be called by isOnUpdateTryFindTarget routine
    /// </summary>
    public virtual void TryFindTarget()
    {
    }

    public virtual void CheckTargetValidity()
    {
    }

    protected IEnumerator IEnum_tryFindTarget()
    {
        isOnUpdateTryFindTarget = true;
        // The lost-detection timer is reset to its full span, 3 s by default, each time the loop
        // starts.
        t0_detecionLost = t_detecionLost;

        while (isOnUpdateTryFindTarget)
        {
            TryFindTarget();

            yield return wait;
        }        
    }

    protected IEnumerator IEnum_checkTargetValidity()
    {
        while (target != null)
        {
            CheckTargetValidity();

            yield return wait;
        }
    }

    /// <summary>
    /// Skips the caller, any candidate sharing its tag and any with hp at or below zero, and
    /// returns null when none is left; candidates farther than about 3162 units (the root of
    /// 9999999) or with hp at or above 9999999 are never picked.
    /// </summary>
    public static Controllable GetTargetInCtrls(Mode _mode, Controllable _caller, List<Controllable> _ctrls)
    {
        Controllable _target = null;
        switch (_mode)
        {
            case Mode.ClosestInExposedCtrls:
                float _minSqrDist = 9999999f;
                for (int i = 0; i < _ctrls.Count; i++)
                {
                    if (_ctrls[i] != _caller && _ctrls[i].tag != _caller.tag)
                    {
                        // Squared distances order candidates the same as distances without a
                        // square root.
                        float _sqrDist = (_caller.tr.position - _ctrls[i].tr.position).sqrMagnitude;
                        if (_sqrDist < _minSqrDist && _ctrls[i].hp.c > 0)
                        {
                            _minSqrDist = _sqrDist;
                            _target = _ctrls[i];
                        }
                    }
                }
                break;

            case Mode.LowHpInExposedCtrls:
                float _minHp = 9999999f;
                for (int i = 0; i < _ctrls.Count; i++)
                {
                    if (_ctrls[i] != _caller && _ctrls[i].tag != _caller.tag)
                    {
                        // Strict less-than keeps the earlier candidate on ties.
                        if (_ctrls[i].hp.c < _minHp && _ctrls[i].hp.c > 0)
                        {
                            _minHp = _ctrls[i].hp.c;
                            _target = _ctrls[i];
                        }
                    }
                }
                break;
        }
        return _target;
    }
}
