/*
 * Skill runs every effect in skills once per cooldown. Use first checks isCoolTimeEnd, then
 * activates the GameObject, starts the countdown coroutine and calls each entry's Use in array
 * order. The coroutine counts the cooldown down in 0.1 s steps, writing the remaining time to
 * coolTime.c, then hides the object and opens the gate again. InitInstance must run before Use,
 * because it fetches the CoolTime stat and sets its length m. Among the nested effect types, only
 * PlayAnimation overrides Use; the rest keep the empty base method.
 */
using Sirenix.OdinInspector;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Skill : SlotItem
{
    public Skill() { }
    /// <summary>
    /// Base's Use does nothing, so a subclass acts only if it overrides Use. The skill field links
    /// an effect back to its owning Skill.
    /// </summary>
    public abstract class Base
    {
        public Skill skill;
        protected Base() { }
        public virtual void Use(Controllable _ctrl, bool isOn, Actor to = null) { }
    }
    public class StartBuff : Skill.Base
    { 
        public Buff buff;
        public StartBuff() { }
    }
    public class OnPlace : Skill.Base
    {
        public GameObject instance;
        public Vector3 pos;
        public Quaternion rot;
        public float interval;
        public int leftCnt;
        public OnPlace() { }
    }
    public class OnPlaceLocal : Skill.Base 
    {
        public GameObject instance;
        public Vector3 pos;
        public Quaternion rot;
        public float interval;
        public int leftCnt;
        public OnPlaceLocal() { }
    }
    public class FollowParent : Skill.Base
    {
        public GameObject instance;
        public Vector3 pos;
        public Quaternion rot;
        public FollowParent() { }
    }
    public class PlayAnimation : Skill.Base
    { 
        public string ani;
        public PlayAnimation() { }
        public override void Use(Controllable _ctrl, bool isOn, Actor to = null)
        {
            // A 0.01 s fade switches to the animator state named by ani almost at once.
            _ctrl.anim.CrossFade(ani, 0.01f);
        }
    }
    public class DoSomething : Skill.Base 
    { 
        public UnityEvent act;
        public DoSomething() { }
    }
    /// <summary>
    /// Use indexes every entry without a null check, so the array and each element must be set.
    /// </summary>
    public Skill.Base[] skills;   
    public List<Thing.Type> requiredThingTypes;
    [HideInInspector]
    public bool isCoolTimeEnd = true;
    StatS coolTime;
    public override SlotItem InitInstance(Controllable _ctrl, SlotItemS _s)
    {
        base.InitInstance(_ctrl, _s);
        coolTime = StatStatic.Get(s.statSs, StatType.CoolTime);
        // The current cooldown length is reset from r.i on every InitInstance, so earlier changes
        // to m are lost.
        // A saved skill's stat has no r (not saved); the skill's own StatR gives the length then.
        coolTime.m = (coolTime.r ?? statRs.Get(StatType.CoolTime)).i;
        return this;
    }
    public override SlotItem Use(Controllable _ctrl, bool _isOn, Actor _to = null, int _idx = 0)
    {
        // StartCoroutine runs the coroutine synchronously up to its first yield, so isCoolTimeEnd
        // is already false before the effects run. A second Use in the same frame is therefore
        // refused.
        if(isCoolTimeEnd == false) return this;
        // The object is activated first because Unity cannot start a coroutine on an inactive
        // GameObject.
        gameObject.SetActive(true);
        StartCoroutine(IEnum_checkCoolTime());
        for(int i = 0; i < skills.Length; i++)       
            skills[i].Use(_ctrl, _isOn, _to);        
        return this;
    }
    protected IEnumerator IEnum_checkCoolTime()
    {
        isCoolTimeEnd = false;
        // For example, with m = 0.25, c becomes 0.15, 0.05 and then -0.05, so the wait lasts about
        // 0.3 s. Each cooldown rounds up to a multiple of 0.1 s, and c can end slightly below
        // zero. With m ≤ 0, the loop is skipped and the gate reopens inside Use itself.
        float t = coolTime.m;
        while(t > 0)
        {
            t -= 0.1f;
            coolTime.c = t;
            yield return new WaitForSeconds(0.1f);
        }
        gameObject.SetActive(false);
        isCoolTimeEnd = true;
    }
}
