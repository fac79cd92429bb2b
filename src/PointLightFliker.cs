/*
 * Flickers a Light by drawing a new target intensity between the min and max every 0.2 seconds,
 * while easing the actual intensity a fraction toward that target each frame.
 */
using UnityEngine;

public class PointLightFliker : MonoBehaviour
{
    float intensity;
    [SerializeField] float minIntesity = 0.8f;
    [SerializeField] float maxIntesity = 1.2f;

    Light mlight;
    float t;

    void Start()
    {
        mlight = GetComponent<Light>();
    }

    void Update()
    {
        // The target starts at 0 until the first draw, so for the first 0.2 seconds the light
        // eases toward 0.
        mlight.intensity = Mathf.Lerp(mlight.intensity, intensity, Time.deltaTime * 10f);
        t += Time.deltaTime;
        if (t < 0.2f) return;

        t = 0f;
        intensity = Random.Range(minIntesity, maxIntesity);

    }

}
