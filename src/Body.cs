/*
 * Base component for a pawn's visual body: it caches its transform on Awake and offers empty
 * UpdateInput and SetMode hooks for subclasses.
 */
using JetBrains.Annotations;
using System.Runtime.CompilerServices;
using UnityEngine;


public abstract class Body : MonoBehaviour
{
    public enum Mode { View, Fps, Tps }
    public Transform tr;

    protected virtual void Awake()
    {
        tr = transform;
    }

    public virtual void UpdateInput()
    {

    }

    public virtual void SetMode(Mode mode_)
    {

    }
}
