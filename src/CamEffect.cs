/*
 * Shakes and zooms the camera it sits on. Once ToggleOn enables it, Update eases the local
 * position and rotation toward a random target scaled by the shake factors, and eases field of
 * view toward a set value. SetShake and SetFov change those targets until they are set again.
 * DoHitShake runs a timed burst that scales the factors by a curve, then puts back the values
 * saved before it, and drives the update itself while the component is disabled.
 */
using System.Collections;
using UnityEngine;

public class CamEffect : MonoBehaviour {
    public static CamEffect ins;

    Transform tr;
    Camera cam;

    float shakePosFactor;
    float shakeAngFactor;
	float shakeLerpDamp = 30f;

	float fov = 50;
	float fovDamp = 3f;

    Vector3 randPos;
    Vector3 randAng;

    Coroutine coru_doHitShake;
    float initShakePosFactor;
    float initShakeAngFactor;
    float initRandPosAngInterval;
    float initShakeLerpDamp;

    float refFov;
    
	void Awake() {
		ins = this;

		tr = transform;
        cam = GetComponent<Camera>();

		// Starts disabled, so Update does nothing until ToggleOn is called.
		enabled = false;
	}

    public void ToggleOn() {
        enabled = true;
    }

    float t;
    protected void Update() {
        UpdateShakeAndFov(Time.deltaTime);
    }

	public void SetClipDistMin(float _dist) {
		cam.nearClipPlane = _dist;
	}

	public void SetFov(float _fov, float _fovDamp) {
		fov = _fov;
		fovDamp = _fovDamp;
	}

    float randPosAngInterval = 0.02f;
    public void SetShake(float _shakePosFactor, float _shakeAngFactor, float _randPosAngInterval = 0.02f, float _shakeLerpDamp = 30f) {
        shakePosFactor = _shakePosFactor;
		shakeAngFactor = _shakeAngFactor;
        randPosAngInterval = _randPosAngInterval;
        shakeLerpDamp = _shakeLerpDamp;
    }

    protected void UpdateShakeAndFov(float _delT) {
        t += _delT;
		// With the default interval of 0.02 and frames of about 0.0167 s, t passes the interval
		// every second frame, so a new random target is picked about that often.
		if (t > randPosAngInterval) {
			randPos = Random.insideUnitSphere;
			randAng = Random.insideUnitSphere;
			t = 0f;
		}
        // At 60 frames per second with damping 30, the factor is 0.5, so each frame closes half
        // the gap; Lerp clamps factors above 1, which makes it snap.
        tr.localPosition = Vector3.Lerp(tr.localPosition, randPos * shakePosFactor, _delT * shakeLerpDamp);
		tr.localRotation = Quaternion.Lerp(tr.localRotation, Quaternion.Euler(randAng * shakeAngFactor), _delT * shakeLerpDamp);

        cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, fov, _delT * fovDamp);
    }

    public void DoHitShake(float _shakePosFactor, float _shakeAngFactor, float _duration, float _randPosAngInterval = 0.02f, float _shakeLerpDamp = 30f) {
		if (!gameObject.activeSelf) return;

        // A burst cut short by a new one keeps the values saved before the first burst, so the
        // final restore returns to those rather than to a burst's scaled factors.
        if (coru_doHitShake != null) {
            StopCoroutine(coru_doHitShake);
        }
        else {	//if coru is newly called, store original value.
            initShakePosFactor = shakePosFactor;
            initShakeAngFactor = shakeAngFactor;
            initRandPosAngInterval = randPosAngInterval;
            initShakeLerpDamp = shakeLerpDamp;
        }
        coru_doHitShake = StartCoroutine(IEnum_doHitShake(_duration, _shakePosFactor, _shakeAngFactor, _randPosAngInterval, _shakeLerpDamp));
    }

    protected IEnumerator IEnum_doHitShake(float _duration, float _shakePosFactor, float _shakeAngFactor, float _randPosAngInterval, float _shakeLerpDamp) {
        float t1 = 0;
        // tSpan makes t1 reach 1 after _duration seconds; a 0.5 s burst adds deltaTime * 2 per
        // frame.
        float tSpan = 1 / _duration;

        randPosAngInterval = _randPosAngInterval;
        shakeLerpDamp = _shakeLerpDamp;

        while (t1 < 1) {
            t1 += Time.deltaTime * tSpan;

            var amountFactor = ACurveManager.ins.zozzz.Evaluate(t1);
            shakePosFactor = _shakePosFactor * amountFactor;
            shakeAngFactor = _shakeAngFactor * amountFactor;

            if (!enabled) UpdateShakeAndFov(Time.deltaTime);
            yield return null;
        }

        shakePosFactor = initShakePosFactor;
        shakeAngFactor = initShakeAngFactor;
        randPosAngInterval = initRandPosAngInterval;
        shakeLerpDamp = initShakeLerpDamp;

        coru_doHitShake = null;
    }
}
