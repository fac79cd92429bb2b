/*
 * Keeps a weather effect on the camera's position and yaw, updating every 0.1 s rather than every
 * frame.
 */
using UnityEngine;

public class WeatherFx : MonoBehaviour
{
    private Transform tr;
    private Transform camTr;
    private float t;

    private void Awake()
    {
        tr = transform;
    }

    private void Update()
    {
        t += Time.deltaTime;
        if (t < 0.1f) return;
        else t = 0f;

        if (camTr && camTr.gameObject.activeSelf)
        {
            tr.position = camTr.position;
            tr.rotation = Quaternion.Euler(0f, camTr.eulerAngles.y, 0f);
        }
        else
        {
            // When the camera is missing or inactive, any Camera is looked up and the move waits
            // for the next tick.
            camTr = FindObjectOfType<Camera>().transform;
            return;
        }
    }
}
