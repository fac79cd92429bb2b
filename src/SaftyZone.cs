/*
 * Runs a shrinking circular zone that damages pawns outside it. ToggleOn activates it with a start
 * and end time on the shared Photon clock; Update then recomputes the radius once a second,
 * lerping from maxRadius to minRadius across that span, and every dmgInterval seconds hits each
 * locally owned controllable whose horizontal distance from the center exceeds the radius.
 * ToggleOff reruns Awake, returning it to full radius, inactive and with Update off.
 */
using System.Collections.Generic;
using UnityEngine;

public class SaftyZone : MonoBehaviour 
{
    public static SaftyZone ins;
    [SerializeField] UiCompass uiCompass;

    [HideInInspector] public float radius;

    [SerializeField] float minRadius = 10f;
    [SerializeField] float maxRadius = 100f;
    [SerializeField] float dmgInterval = 5f;
    [SerializeField] float dmg = 15f;
    /// <summary>
    /// Damage payload built once in Awake and reused for every hit.
    /// </summary>
    DmgInfo d;
    [HideInInspector] public Transform tr;

    /// <summary>
    /// Taken from GameManager in ToggleOn and checked each damage tick.
    /// </summary>
    List<Controllable> exposedCtrls;
    float radius_;
    /// <summary>
    /// t counts toward dmgInterval, t0 toward the one-second radius update.
    /// </summary>
    float t, t0;
    float startTime;
    float changeDurationR;
    [HideInInspector] public bool isOn;
    float scaleZ;


    void Awake() {
        ins = this;
        tr = transform;

        radius = maxRadius;
        radius_ = radius;
        scaleZ = tr.localScale.z;
        // X and Y scale follow the radius; Z keeps its original value.
        tr.localScale = new Vector3(radius * 2.05f, radius * 2.05f, scaleZ);

        d.dmg = dmg;
        d.offensePoint = 9999999f;
        d.dmgType = DmgType.SaftyZone;

        gameObject.SetActive(false);
        enabled = false;
    }

    public void ToggleOn(float _startTime, float _endTime) {
        gameObject.SetActive(true);
        isOn = true;
        enabled = true;
        startTime = _startTime;
        // Stored as a reciprocal so Update multiplies by it.
        changeDurationR = 1f / (_endTime - startTime);
        exposedCtrls = GameManager.ins.GetCtrls();
        // The compass is shown only when the local pawn still has hp.
        if (GameManager.ins.localCtrl.hp.c > 0) {
            uiCompass.Toggle(true);
        }
    }
    
    public void ToggleOff() {
        Awake();
    }

    void Update() {
        

        t0 += Time.deltaTime;
        if (t0 > 1) {
            t0 = 0;
            // Lerp clamps its factor to 0..1, so the radius holds at maxRadius before startTime
            // and at minRadius after the end; e.g. 100 to 10 over 100 s, 50 s in, gives 55.
            radius_ = Mathf.Lerp(maxRadius, minRadius, (GameManager.ins.photonT - startTime) * changeDurationR);
            radius = Mathf.Round(radius_);
            tr.localScale = new Vector3(radius * 2.05f, radius * 2.05f, scaleZ);
        }

        t += Time.deltaTime;
        if (t > dmgInterval) {
            t = 0;
            for (int i = 0; i < exposedCtrls.Count; i++) {
                Controllable ctrl = exposedCtrls[i];
                // Each client damages only the controllables it owns.
                if (ctrl.pView.isMine) {
                    // The center is lifted to the pawn's height, so only the X/Z distance counts.
                    Vector3 playerTrPosXZ = new Vector3(tr.position.x, ctrl.tr.position.y, tr.position.z);
                    Vector3 vecToPlayer = playerTrPosXZ - ctrl.tr.position;
                    float distance = vecToPlayer.magnitude;
                    if (distance > radius) {
                        ctrl.OnHit(d);
                    }
                }
            }
        }
    }

    public bool IsInSaftyZone(Transform _tr) {
        Vector3 vecToPawn = _tr.position - tr.position;
        vecToPawn = new Vector3(vecToPawn.x, 0, vecToPawn.z);
        // The 10-unit allowance lets pawns just past the edge count as inside; with radius 50, a
        // pawn 58 units away gives 48 and returns true.
        float distance = vecToPawn.magnitude - 10;
        if (distance <= radius) {
            return true;
        }
        return false;
    }
}
