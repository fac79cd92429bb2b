// Stand-in for the LeanTween library: a small tween runner on the frame loop (value tweens, delayed calls, cancel, delays, eases, callbacks).
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Only these seven eases exist, far fewer than LeanTween offers, and Ease gives linear as the
/// plain ratio.
/// </summary>
public enum LeanTweenType { linear, easeOutCubic, easeInOutSine, easeInQuint, easeOutQuint, easeInSine, easeOutSine }

public class LTDescr
{
    public int uniqueId;
    internal GameObject target;
    internal bool hasTarget;
    internal float from, to, time, delay, passed;
    internal LeanTweenType ease = LeanTweenType.linear;
    internal Action<float> onUpdate;
    internal Action onComplete;
    internal bool done;

    public LTDescr setDelay(float delay) { this.delay = delay; return this; }
    public LTDescr setEase(LeanTweenType easeType) { ease = easeType; return this; }
    public LTDescr setEaseInQuint() { ease = LeanTweenType.easeInQuint; return this; }
    public LTDescr setEaseOutQuint() { ease = LeanTweenType.easeOutQuint; return this; }
    public LTDescr setEaseInSine() { ease = LeanTweenType.easeInSine; return this; }
    public LTDescr setEaseOutSine() { ease = LeanTweenType.easeOutSine; return this; }
    public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }

    internal static float Ease(LeanTweenType type, float t)
    {
        switch (type)
        {
            case LeanTweenType.easeOutCubic: { float u = t - 1f; return u * u * u + 1f; }
            case LeanTweenType.easeInOutSine: return -(Mathf.Cos(Mathf.PI * t) - 1f) * 0.5f;
            case LeanTweenType.easeInQuint: return t * t * t * t * t;
            case LeanTweenType.easeOutQuint: { float u = t - 1f; return u * u * u * u * u + 1f; }
            case LeanTweenType.easeInSine: return 1f - Mathf.Cos(t * Mathf.PI * 0.5f);
            case LeanTweenType.easeOutSine: return Mathf.Sin(t * Mathf.PI * 0.5f);
            default: return t;
        }
    }

    // Advances by dt; returns true when the tween has finished (callbacks already run).
    internal bool Step(float dt)
    {
        if (hasTarget && target == null) return true;
        if (delay > 0f)
        {
            delay -= dt;
            if (delay > 0f) return false;
            dt = -delay;
            delay = 0f;
        }
        passed += dt;
        float ratio = time <= 0f ? 1f : Mathf.Clamp01(passed / time);
        if (onUpdate != null) onUpdate(from + (to - from) * Ease(ease, ratio));
        if (done) return true;
        if (ratio < 1f) return false;
        done = true;
        if (onComplete != null) onComplete();
        return true;
    }
}

public class LeanTween
{
    static LeanTweenRunner runner;
    static int nextId = 1;

    static LTDescr Add(GameObject gameObject, float time)
    {
        if (runner == null)
        {
            var go = new GameObject("~LeanTween");
            UnityEngine.Object.DontDestroyOnLoad(go);
            runner = go.AddComponent<LeanTweenRunner>();
        }
        // The id is a plain counter from 1, while LeanTween packs a pool slot and a counter into
        // uniqueId; here only cancel(int) reads it.
        var d = new LTDescr { uniqueId = nextId++, target = gameObject, hasTarget = gameObject != null, time = time };
        runner.tweens.Add(d);
        return d;
    }

    public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time)
    {
        var d = Add(gameObject, time);
        d.onUpdate = callOnUpdate; d.from = from; d.to = to;
        return d;
    }

    public static LTDescr delayedCall(float delayTime, Action callback) { return delayedCall(null, delayTime, callback); }

    public static LTDescr delayedCall(GameObject gameObject, float delayTime, Action callback)
    {
        var d = Add(gameObject, delayTime);
        d.onComplete = callback;
        return d;
    }

    public static void cancel(GameObject gameObject)
    {
        if (runner == null) return;
        foreach (var d in runner.tweens) if (d.hasTarget && d.target == gameObject) d.done = true;
        runner.tweens.RemoveAll(d => d.hasTarget && d.target == gameObject);
    }

    public static void cancel(int uniqueId)
    {
        if (runner == null) return;
        foreach (var d in runner.tweens) if (d.uniqueId == uniqueId) d.done = true;
        runner.tweens.RemoveAll(d => d.uniqueId == uniqueId);
    }
}

// The hidden object's behaviour that advances every running tween once a frame.
public class LeanTweenRunner : MonoBehaviour
{
    internal readonly List<LTDescr> tweens = new List<LTDescr>();

    void Update()
    {
        float dt = Time.deltaTime;
        foreach (var d in tweens.ToArray())
        {
            if (d.done) continue;
            if (d.Step(dt)) { d.done = true; tweens.Remove(d); }
        }
    }
}
