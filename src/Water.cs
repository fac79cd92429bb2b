/*
 * A water volume. On request it swaps the scene fog for underwater fog, and it spawns pooled
 * splash effects at surface height. Objects on the chosen layers get EnterToWater and
 * ExitFromWater messages as they cross its trigger.
 */
using UnityEngine;

public class Water : MonoBehaviour
{
    public LayerMask lMask;
    public Transform[] splashes;

    public float surfacePosY;
    public Color fogColor;
    Color fogColorInit;
    float fogDensityInit;
    public float fogDensity = 0.02f;

    private void Awake()
    {
        // Captured at Awake so switching underwater off restores the fog as it was then.
        fogColorInit = RenderSettings.fogColor;
        fogDensityInit = RenderSettings.fogDensity;
    }

    public void ToggleUnderwater(bool _isOn)
    {
        RenderSettings.fogColor = _isOn ? fogColor : fogColorInit;
        RenderSettings.fogDensity = _isOn ? fogDensity : fogDensityInit;
    }

    public void MakeSplash(Vector3 pos, int size)
    {
        // size indexes splashes directly, so it must lie between 0 and splashes.Length - 1; the
        // splash sits at surfacePosY whatever pos.y is.
        PoolManager.ins.GetObjectFromPool(splashes[size], 
            new Vector3(pos.x, surfacePosY, pos.z), 
            Quaternion.Euler(-90f, 0f, 0f));
    }

    private void OnTriggerEnter(Collider col)
    {
        if (lMask == (lMask | (1 << col.gameObject.layer)))
        {
            col.SendMessage("EnterToWater", this, SendMessageOptions.DontRequireReceiver);
        }
    }

    private void OnTriggerExit(Collider col)
    {
        if (lMask == (lMask | (1 << col.gameObject.layer)))
        {
            col.SendMessage("ExitFromWater", this, SendMessageOptions.DontRequireReceiver);
        }
    }
}
