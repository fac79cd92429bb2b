/*
 * Finds a target inside a sphere and a forward cone, then watches it by distance. TryFindTarget
 * takes colliders on lMask within dist. It skips its own transform, and skips colliders that share
 * the caller's tag unless the tag is "H". Of those in the cone it keeps the nearest. On a find it
 * messages the caller, stops the update search and starts the base class's validity coroutine on
 * the caller. CheckTargetValidity sends OnTargetLost and clears the target once it is farther than
 * lostDist.
 */
using UnityEngine;

public class DetectorDistAndAngle : Detector
{
    [SerializeField] private float dist = 35;
    [SerializeField] private float lostDist = 30;
    /// <summary>
    /// Cosine threshold: 0.8 lets in directions within about 37 degrees of forward.
    /// </summary>
    [SerializeField] private float largestDot = 0.8f;

    public override void TryFindTarget()
    {
        Collider[] colls = Physics.OverlapSphere(tr.position, dist, lMask);
        Collider closestColl = null;
        // Starts large so the first collider that passes wins; squared distances are compared so
        // no square root is needed.
        float sqrDist = 9999999;
        // The cone threshold stays fixed, and only distance narrows the choice.
        float dot = largestDot;
        for (int i = 0; i < colls.Length; i++)
        {
            Transform tempTr = colls[i].transform;
            if (tempTr != tr)
            {
                if (colls[i].tag != caller.tag || colls[i].tag == "H")
                {
                    float tempSqrDist = (tr.position - tempTr.position).sqrMagnitude;

                    if (tempSqrDist < sqrDist)
                    {
                        float dirDot = Vector3.Dot(tr.forward, (tempTr.position - tr.position).normalized);
                        if (dirDot > dot)
                        {
                            sqrDist = tempSqrDist;
                            closestColl = colls[i];
                        }
                    }




                }
            }
        }
        if (closestColl)
        {
            target = closestColl.GetComponent<Actor>();
            caller.SendMessage("OnTargetDetected", target);
            isOnUpdateTryFindTarget = false;
            caller.StartCoroutine(IEnum_checkTargetValidity());

        }

    }
    public override void CheckTargetValidity()
    {
        // Real distance, not squared, because it is compared with lostDist directly.
        float mag = (target.tr.position - tr.position).magnitude;
        if (mag > lostDist)
        {
            caller.SendMessage("OnTargetLost", target);
            target = null;
        }
    }
}
