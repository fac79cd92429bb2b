/*
 * Forwards each hit received here to the Controllable found on or above this object, as a block.
 */
using UnityEngine;

public class Shield : MonoBehaviour
{
    [SerializeField] Controllable ctrl;

    void Awake()
    {
        ctrl = GetComponentInParent<Controllable>();
    }

    void OnHit(DmgInfo _d)
    {
        ctrl.OnBlock(_d);
    }

}
