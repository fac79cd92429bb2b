/*
 * Flies a pooled object on a ballistic path without physics. Init sets its velocity and a random
 * spin and enables it; Update applies a downward acceleration of 6 and returns the object to the
 * pool after one second.
 */
using UnityEngine;

public class ShellNonPhysics : MonoBehaviour
{
    [HideInInspector]
    public Transform tr;
    private Vector3 vel;
    private Vector3 angVel;
    private float t;

    private void Awake()
    {
        this.tr = transform;
        // Stays disabled until Init, so Update never moves the object before a velocity is set.
        this.enabled = false;
    }
    private void Init(Vector3 _vel)
    {
        this.vel = _vel;
        // The random spin vector has a length up to 300 degrees per second.
        this.angVel = Random.insideUnitSphere * 300.0f;
        this.t = 0.0f;
        this.enabled = true;
    }
    private void Update()
    {
        this.t += Time.deltaTime;
        if (this.t > 1.0f)
        {
            PoolManager.ins.ReturnObjToPoolAndSetParentToPoolRoot(this.tr);
            return;
        }
        this.vel += Vector3.down * 6.0f * Time.deltaTime;
        this.tr.position += this.vel * Time.deltaTime;
        this.tr.rotation *= Quaternion.Euler(this.angVel * Time.deltaTime);
    }
}
