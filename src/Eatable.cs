/*
 * Food item whose use is limited by a cooldown stat; each use consumes one unit, and the item
 * destroys itself when a pawn's stack runs out.
 */
using System.Collections.Generic;
using UnityEngine;

public class Eatable : Thing
{
    StatS coolTime;
    public float minConditionCanBeRotten = 0.5f;
    public Eatable() { }
    public override SlotItem InitInstance(Controllable _ctrl, SlotItemS _s)
    {
        base.InitInstance(_ctrl, _s);
        // Caches the CoolTime stat and hides the object until it is used.
        coolTime = StatStatic.Get(s.statSs, StatType.CoolTime);
        gameObject.SetActive(false);
        return this;
    }
    // use
    public override SlotItem Use(Controllable _ctrl, bool _isOn, Actor _to = null, int _idx = 0)
    {
        if (coolTime == null)
        {
            coolTime = StatStatic.Get(s.statSs, StatType.CoolTime);
        }
        // While c is above zero the cooldown is still running and the use is ignored.
        if (coolTime.c > 0)
        {
            return this;
        }

        base.Use(_ctrl, _isOn);
        // Restarts the cooldown at its maximum. For example, quantity 1 drops to 0, so the pawn's
        // record, slot and shortcut are cleared.
        coolTime.c = coolTime.m;
        s.q--;
        if (s.q <= 0)
        {
            if (_ctrl is Pawn)
            {
                Pawn pawn = (_ctrl as Pawn);
                pawn.s.thingSs.Remove(s);
                slot.si = null;
                shortCutBtn.Init(slot);
                Destroy(gameObject);
            }
        }

        return this;
    }
}
