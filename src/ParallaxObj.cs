/*
 * Offsets an object from its start position by moveFactor times the camera's position, for
 * parallax; e.g. camera x 10 with factor 0.7 shifts it 7. It stays disabled until ToggleOn
 * supplies the camera.
 */
using UnityEngine;

public class ParallaxObj : MonoBehaviour
{
    Transform camTr;
    Transform tr;
    Vector3 initPos;
    [SerializeField] float moveFactor = 0.7f;

    void Awake() {
        tr = transform;
        initPos = tr.position;
        enabled = false;
    }

    public void ToggleOn(Transform _camTr) {
        camTr = _camTr;
        enabled = true;
    }

    public void ToggleOff() {
        enabled = false;
    }

    void Update() {
        // Y moves at 0.7 of the X factor; z stays at initPos.z.
        tr.position = initPos + new Vector3(camTr.position.x * moveFactor, camTr.position.y * 0.7f * moveFactor, 0f);
    }
}
