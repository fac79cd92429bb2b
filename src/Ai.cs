/*
 * Base for AI behaviours. Every event hook is an empty virtual and both weapon queries return
 * null, so a subclass overrides only what it handles. State lists the modes a subclass can record
 * in the state field.
 */
using Sirenix.OdinInspector;
using UnityEngine;

public class Ai : SerializedMonoBehaviour
{
    public State state;

    public virtual void OnSpawned()
    {
        
    }

    public virtual void OnGameStateChanged(GameManager.State _state)
    {
        
    }

    /// <summary>
    /// Returns null here, so callers get no weapon unless a subclass overrides this.
    /// </summary>
    public virtual SlotItemS GetWeakerWeapon(WeaponBase _weapon)
    {
        return null;
    }

    public virtual SlotItemS GetBestWeapon()
    {
        return null;
    }

    public virtual void OnAttacked(Actor _from)
    {
        
    }

    public virtual void OnTargetDetected(Actor _target)
    {

    }

    public virtual void OnTargetLost(Actor _target)
    {
        
    }

    public enum State
    {
        Idle,
        Wander,
        Patrol,
        Engage,
        Attack,
        RunAway,
        RangeAttack,
        MeleeAttack,
        Waiting,
    }
}
