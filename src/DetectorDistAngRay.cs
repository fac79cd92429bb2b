/*
 * Detects an actor that is in range, in front and visible by ray, and reports changes through
 * events. Each collider's actor point is tested against the forward cone and then raycast on
 * lMask_ray. The first actor whose ray hit lands on its own transform is taken. A newly seen actor
 * becomes target and fires e_detected. While nothing is seen, a countdown falls by updateInterval
 * on each call; when it drops below zero it resets, e_detectionLost fires and the target clears.
 */
using UnityEngine;

public class DetectorDistAngRay : Detector
{

    [SerializeField] private LayerMask lMask_ray;
    public float dist = 10;
    public float largestDot = 0.8f;
    private RaycastHit hit;

    public override void TryFindTarget()
    {
        Actor tempDetectedActor = null;
        Collider[] colls = Physics.OverlapSphere(tr.position, dist, lMask);
        if (colls.Length > 0)
        {
            float dot = largestDot;


            for (int i = 0; i < colls.Length; i++)
            {
                Actor tempActor = colls[i].GetComponent<Actor>();
                // Aims at the actor's position plus centerOffset, so the cone and the ray both use
                // that offset point.
                Vector3 dir = (tempActor.tr.position + tempActor.centerOffset - tr.position).normalized;
                float tempDot = Vector3.Dot(tr.forward, dir);
                if (tempDot > dot)
                {
                    // The ray is limited to dist and stops at the first collider on lMask_ray, so
                    // anything in between hides the actor.
                    if (Physics.Raycast(tr.position, dir, out hit, dist, lMask_ray))
                    {
                        if (hit.transform == tempActor.tr)
                        {
                            dot = tempDot;
                            tempDetectedActor = tempActor;
                            // Collider order decides among several visible actors.
                            break;
                        }
                    }

                }
            }
        }


        if (tempDetectedActor)
        {
            // Seeing the same actor again fires nothing, so e_detected fires once for each new
            // actor.
            if (tempDetectedActor != lastDetectedActor)
            {
                target = tempDetectedActor;
                lastDetectedActor = tempDetectedActor;
                e_detected.Invoke(target);
            }
        }
        else if (target)
        {
            // Starting from 2 with updateInterval 0.5, the countdown goes 1.5, 1.0, 0.5, 0.0 and
            // -0.5, so the loss fires on the fifth call without a sighting.
            t0_detecionLost -= updateInterval;

            if (t0_detecionLost < 0)
            {
                t0_detecionLost = t_detecionLost;
                // The lost actor goes with the event before the target is cleared.
                e_detectionLost.Invoke(target);
                target = null;
                // tempDetectedActor is null here, so lastDetectedActor clears and the same actor
                // counts as new when it is next seen.
                lastDetectedActor = tempDetectedActor;
            }
        }
    }

}
