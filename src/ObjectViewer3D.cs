using UnityEngine;
public class ObjectViewer3D : MonoBehaviour
{
    public enum AniType
    {
        InUp,
        InDown,
        InLeft,
        InRight
    }
    [SerializeField] UiDragPanel dragPn;
    [SerializeField] ReflectionProbe rProbe;
    [SerializeField] Transform root_dLight;
    [SerializeField] Light dLight;

    public Transform root_spawn;

    private Transform targetTr;
    private float rotateSpeed;

    /// <summary>
    /// Assigns the target and settings before activating, so the first Update after showing already
    /// has them.
    /// </summary>
    public void Show(Transform _targetTr, UiDragPanel _uiDragPn, float _rProbeIntensity, float _rotateSpeed)
    {
        ChangeTargetTr(_targetTr, _uiDragPn, _rProbeIntensity, _rotateSpeed);
        gameObject.SetActive(true);
    }
    public void ChangeTargetTr(Transform _targetTr, UiDragPanel _uiDragPn, float _rProbeIntensity, float _rotateSpeed)
    {
        targetTr = _targetTr;
        // Replaces the inspector-assigned drag panel, which Update reads every frame.
        dragPn = _uiDragPn;
        rotateSpeed = _rotateSpeed;
        rProbe.intensity = _rProbeIntensity;
    }
    public void Hide()
    {
        gameObject.SetActive(false);
    }

    void Update()
    {
        // Unity's object check also skips a destroyed target.
        if (targetTr)
        {
            // Yaws about the target's local Y axis; drag is per frame, auto-spin per second, e.g.
            // delta.x 10 with speed 0 turns -3 degrees.
            targetTr.rotation *= Quaternion.Euler(0f, -dragPn.delta.x * 0.3f + rotateSpeed * Time.deltaTime, 0f);
        }
    }
}
