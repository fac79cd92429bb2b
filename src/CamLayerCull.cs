/*
 * Hands the inspector's per-layer cull distances to this object's Camera once, on Awake.
 */
using UnityEngine;

public class CamLayerCull : MonoBehaviour
{
    [SerializeField]
    private float[] culls;

    private void Awake()
    {
        this.GetComponent<Camera>().layerCullDistances = this.culls;
    }
}
