/*
 * Interactable that moves a human pawn onto a ladder and lets it climb by root motion. After the
 * base interaction runs, IEnum_useLadder disables normal control and physics and turns the pawn
 * toward the down anchor. It then feeds climb input to the animator and applies its motion until
 * the pawn reaches the bottom or the top exit. At the top, IEnum_fixedUpdate keeps applying root
 * motion during the exit animation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Ladder : Interactable
{
    public Transform down;
    public Transform up;

    /// <summary>
    /// The climbing pawn, shared with IEnum_fixedUpdate.
    /// </summary>
    PawnHuman human;

    public Ladder() { }
    public override void OnInteract(Controllable _ctrl)
    {
        base.OnInteract(_ctrl);
        StartCoroutine("IEnum_useLadder", _ctrl as Pawn);
    }

    IEnumerator IEnum_useLadder(PawnHuman _human)
    {
        human = _human;
        human.control.enabled = false;
        human.rg.useGravity = false;
        human.rg.isKinematic = true;

        // approach to ladder
        float t = 0;
        // Lerping from the current pose with a growing t closes in on the anchor; once t reaches
        // 1, after about a second, the pawn lands on it exactly.
        while (t < 1)
        {
            t += Time.deltaTime;

            human.tr.rotation = Quaternion.Lerp(human.tr.rotation, down.rotation, t);
            human.tr.position = Vector3.Lerp(human.tr.position, new Vector3(down.position.x, human.tr.position.y, down.position.z), t);

            yield return null;
        }
        human.rg.useGravity = false;
        human.rg.isKinematic = true;

        // attach to ladder
        human.pView.RPC("Rpc_animCrossFade", PhotonTargets.All, "LadderStay", 0.02f, 0);
        while (true)
        {
            human.control.curInput.UpdateInput(Time.deltaTime);
            human.anim.SetFloat(AnimParam.moveY, human.control.curInput.move.y);

            // The body is kinematic, so the animator's root motion is added to the position by
            // hand.
            human.rg.position += human.anim.deltaPosition;

            // The -0.1 and 0.1 thresholds form a dead zone; small input keeps the pawn hanging.
            if (human.control.curInput.move.y < -0.1f)
            {
                // 내려가는 코드
                if (human.tr.position.y <= down.position.y)
                {
                    human.pView.RPC("Rpc_animCrossFade", PhotonTargets.All, "Loco", 0.02f, 0);
                    human.control.enabled = true;
                    human.rg.useGravity = true;
                    human.rg.isKinematic = false;
                    break;
                }
            }
            if (human.control.curInput.move.y > 0.1f)
            {
                // 올라가는 코드
                if (human.tr.position.y >= up.position.y - 1.7f)
                {
                    // Within 1.7 units below the top anchor, the climb is driven upward and the
                    // collider becomes a trigger so the pawn can pass over the edge. After 0.2 s
                    // the exit animation plays with fixed-step root motion for 1 s before control
                    // returns.
                    human.anim.SetFloat("moveY", 1);
                    human.GetComponent<CapsuleCollider>().isTrigger = true;
                    yield return new WaitForSeconds(0.2f);
                    human.pView.RPC("Rpc_animCrossFade", PhotonTargets.All, "TopExit", 0.05f, 0);
                    StartCoroutine("IEnum_fixedUpdate");
                    yield return new WaitForSeconds(1);
                    human.pView.RPC("Rpc_animCrossFade", PhotonTargets.All, "Loco", 0.02f, 0);
                    StopCoroutine("IEnum_fixedUpdate");
                    human.GetComponent<CapsuleCollider>().isTrigger = false;
                    human.control.enabled = true;
                    human.rg.useGravity = true;
                    human.rg.isKinematic = false;
                    break;
                }
            }

            yield return null;
        }
    }

    IEnumerator IEnum_fixedUpdate()
    {
        while (true)
        {
            human.rg.position += human.anim.deltaPosition;
            // Runs once per physics step until IEnum_useLadder stops it by name.
            yield return new WaitForFixedUpdate();
        }
    }
}
