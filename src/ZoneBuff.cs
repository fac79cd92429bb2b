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
		// The game's buff of this zone's type.
		buff = GameInfo.ins.buffs.Find(x => x.type == buffType);
	}

	void OnTriggerEnter(Collider other)
    {
        // Only colliders sharing this zone's own tag are affected.
        if (!other.CompareTag(tag)) return;

        // A collider already inside is ignored, so a second enter does not stack a second buff.
        if (buffOnTargets.ContainsKey(other))
            return;

        // The clone goes on the Controllable whose own collider entered (none when it lacks the stat
        // the buff changes).
        Controllable ctrl_ = other.GetComponent<Controllable>();
        Buff _buff = ctrl_ ? ((Buff)buff.Clone()).Apply(null, ctrl_, lv) : null;
        if (_buff == null) return;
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
