/*
 * Launches layer 8 controllables entering the trigger along jumpDirRoot's forward axis at
 * jumpVelY.
 */
using UnityEngine;

public class PlatformJump : MonoBehaviour 
{
    [SerializeField] Transform jumpDirRoot;
    [SerializeField] float jumpVelY = 20;

    void OnTriggerEnter(Collider col)
    {
        if (col.gameObject.layer == 8) {
            Controllable ctrl = col.GetComponent<Controllable>();
            if (ctrl is PawnHuman) {
                PawnHuman pH = (PawnHuman)ctrl;
                pH.anim.SetFloat(AnimParam.tJump, 0.5f);
            }
            // Added rather than assigned, so the body keeps its existing velocity as well.
            ctrl.rg.velocity += jumpDirRoot.forward * jumpVelY;
        }
    }
}
