/*
 * Forces the ani animation state, cross-faded over crossFadeT seconds, on a PawnHuman entering the
 * trigger on layer 8, and sets its checkType animator trigger when it leaves.
 */
using UnityEngine;

public class PlatformForceAnim : MonoBehaviour {
    public string ani;
    public float crossFadeT = 0.15f;

    public void OnTriggerEnter(Collider col) {
        if (col.gameObject.layer == 8) {
            PawnHuman ctrl = col.GetComponent<PawnHuman>();
            if (ctrl) {
                ctrl.anim.CrossFade(ani, crossFadeT);
            }
		}
	}

    public void OnTriggerExit(Collider col) {
        if (col.gameObject.layer == 8) {
            PawnHuman ctrl = col.GetComponent<PawnHuman>();
            if (ctrl) {
                ctrl.anim.SetTrigger("checkType");
            }
		}
	}
}
