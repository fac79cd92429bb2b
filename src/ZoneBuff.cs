using System.Collections.Generic;
using UnityEngine;

public class ZoneBuff : MonoBehaviour
{
	private Buff buff;
    /// <summary>
    /// Tracks one buff clone per collider so each target's buff can be cancelled on exit.
    /// </summary>
    private Dictionary<Collider, Buff> buffOnTargets = new Dictionary<Collider, Buff>();
    [SerializeField] private BuffType buffType;
    [SerializeField] private int lv;

	void Awake()
	{
	}

	void OnTriggerEnter(Collider other)
    {
        // Only colliders sharing this zone's own tag are affected.
        if (!other.CompareTag(tag)) return;

        // A collider already inside is ignored, so a second enter does not stack a second buff.
        if (buffOnTargets.ContainsKey(other))
            return;

        Buff _buff = (Buff)buff.Clone();        
        buffOnTargets.Add(other, _buff);
    }

	void OnTriggerExit(Collider other)
    {
        if (!other.CompareTag(tag)) return;

        if (!buffOnTargets.ContainsKey(other))
            return;

        buffOnTargets[other].Cancle();
        buffOnTargets.Remove(other);
    }

}
