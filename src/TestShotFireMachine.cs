/*
 * Test emitter whose Start coroutine loops forever, firing a pooled shot every 0.13 seconds. Each
 * shot gets fixed damage and speed and is aimed along this object's rotation plus a small random
 * tilt.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TestShotFireMachine : MonoBehaviour {

    [SerializeField] Shot p_shot;

    Transform tr;
    void Awake()
    {
        tr = transform;
    }

    // Use this for initialization
    IEnumerator Start () {
        while (true)
        {
            Shot();

            yield return new WaitForSeconds(0.13f);
        }
    }

    void Shot()
    {
        DmgInfo d_ = new DmgInfo()
        {
            dmg = 30f,
            speed = 200f,
            p = p_shot,
        };

        // The random vector lies inside a sphere of radius 5, so each Euler angle of the tilt is
        // at most 5 degrees.
        var shot_ = PoolManager.ins.GetShot(p_shot, tr.position, tr.rotation * Quaternion.Euler(Random.insideUnitSphere * 5f));
        shot_.Init(d_);
    }
	
}
