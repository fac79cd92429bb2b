/*
 * Re-renders a reflection probe every delT seconds. Starting t at delT makes the first render
 * happen on the first Update.
 */
using UnityEngine;

public class RProbeUpdater : MonoBehaviour
{
    [SerializeField] ReflectionProbe rProbe;
    [SerializeField] float delT = 1f;
    
    float t;

    void Start()
    {
        t = delT;
    }

	void Update ()
    {
        t += Time.deltaTime;

        if (t < delT)
            return;

        t = 0f;
        rProbe.RenderProbe();

    }
}
