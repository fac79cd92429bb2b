/*
 * Invokes its UnityEvent whenever a collider with the checking tag enters this trigger.
 */
using UnityEngine;
using UnityEngine.Events;

public class Trigger : MonoBehaviour
{
    public string checkingTag;
    public UnityEvent eOnTriggerEnter;

    public void OnTriggerEnter(Collider col)
    {
        if(col.CompareTag(checkingTag))
        {
            eOnTriggerEnter.Invoke();
        }        
    }
}
