/*
 * When a layer 8 collider enters and cusionFactor is positive, reflects its rigidbody velocity
 * about the platform's up axis and adds that as a force scaled by cusionFactor.
 */
using UnityEngine;



public class PlatformCusion : MonoBehaviour
{
    public float cusionFactor;

    Transform tr;

    void Awake() {
        tr = transform;
    }

    void OnTriggerEnter(Collider col) {
        if (cusionFactor > 0 && col.gameObject.layer == 8) {
            Controllable ctrl = col.GetComponent<Controllable>();
            // Only human pawns have this animator, so only they are switched to the falling loop.
            if (ctrl is PawnHuman) {
                PawnHuman pH = (PawnHuman)ctrl;
                pH.anim.CrossFade("FallingLoop", 0.02f);
            }
            print("reflect !");
            Vector3 v = Vector3.Reflect(ctrl.rg.velocity, tr.up);
            ctrl.rg.AddForce(v * cusionFactor);
        }
    }
}
