/*
 * Caches its Transform in Awake so other code can read tr.
 */
using UnityEngine;

public class SceneNode : MonoBehaviour
{
    [HideInInspector] public Transform tr;

    void Awake() {
        tr = transform;
    }
}
