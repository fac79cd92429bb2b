/*
 * Holds prefab-and-sound sets for hit, explosion and destroy effects. Destroy takes one pooled
 * instance of each destroy prefab from PoolManager at the given position and rotation.
 */
using UnityEngine;
using System;

[Serializable]
public class HitEffect
{
    public Transform[] prefabs;
    public AudioClip sound;
}
public class HitEffectCtrl : MonoBehaviour
{
    public HitEffect hit;
    public HitEffect explosion;
    public HitEffect destroy;

    public void OnHit()
    {

    }
    public void OnExplosion()
    {

    }
    public void Destroy(Vector3 pos, Quaternion rot)
    {
        for (int i = 0; i < destroy.prefabs.Length; i++)
        {
            PoolManager.ins.GetObjectFromPool(destroy.prefabs[i], pos, rot);
        }
    }
}
