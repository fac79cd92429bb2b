/*
 * Picks the nearest actor within dist and watches it. The search ignores the caller's own object,
 * and ignores colliders that share its tag unless the tag is "H". A find sends OnTargetDetected to
 * the caller, stops the per-update search and starts the base validity coroutine on the caller.
 * The target is dropped once it is beyond lostDist or its object is on layer 0.
 */
using UnityEngine;

public class DetectorOnlyDistance : Detector
{
    [SerializeField] private float dist = 10;
    [SerializeField] private float lostDist = 30;

    public override void TryFindTarget()
    {
        Collider[] colls = Physics.OverlapSphere(tr.position, dist, lMask);
        float sqrDist = 9999999;
        Collider closestColl = null;

        for (int i = 0; i < colls.Length; i++)
        {
            if (colls[i].gameObject != caller.gameObject)
            {
                if (colls[i].tag != caller.tag || colls[i].tag == "H")
                {
                    float tempSqrDist = (tr.position - colls[i].transform.position).sqrMagnitude;
                    if (tempSqrDist < sqrDist)
                    {
                        sqrDist = tempSqrDist;
                        closestColl = colls[i];
                    }
                }
            }
        }
        if (closestColl)
        {
            // GetComponentInParent lets a collider on a child object find the Actor above it.
            target = closestColl.GetComponentInParent<Actor>();
            caller.SendMessage("OnTargetDetected", target);
            isOnUpdateTryFindTarget = false;
            caller.StartCoroutine(IEnum_checkTargetValidity());
        }

    }

    public override void CheckTargetValidity()
    {
        float mag = (target.tr.position - tr.position).magnitude;
        if (mag > lostDist)
        {
            caller.SendMessage("OnTargetLost", target);
            target = null;
        }

        // The null check skips this test once the distance check has cleared the target, so at
        // most one OnTargetLost is sent per call.
        if (target != null && target.gameObject.layer == 0)
        {
            caller.SendMessage("OnTargetLost", target);
            target = null;
        }
    }
}
