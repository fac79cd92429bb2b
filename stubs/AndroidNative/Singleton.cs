// Stand-in for Stan's Assets' SA.Common.Pattern.Singleton: one lazily made component per type on a kept object; plus the frame queue the Android Native stand-ins answer through.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SA.Common.Pattern
{
    public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    var go = new GameObject(typeof(T).Name);
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<T>();
                }
                return instance;
            }
        }
    }
}

// Runs answers of the Android Native stand-ins on the next frame, as the Java side would call back later.
public class AndroidNativeStandInLoop : MonoBehaviour
{
    static AndroidNativeStandInLoop loop;
    readonly List<Action> queue = new List<Action>();

    internal static void Later(Action action)
    {
        if (loop == null)
        {
            var go = new GameObject("~AndroidNative");
            DontDestroyOnLoad(go);
            loop = go.AddComponent<AndroidNativeStandInLoop>();
        }
        loop.queue.Add(action);
    }

    void Update()
    {
        var now = queue.ToArray();
        queue.Clear();
        foreach (var a in now) a();
    }
}
