using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

public class CamHoverCraftFps : Cam {
    public override void UpdateCam(bool _isOnOrbit, Vector2 _moveInput, Vector2 _lookInput, float deltaT) {
        camRoot.localRotation = Quaternion.Lerp(camRoot.localRotation, Quaternion.Euler(0, _moveInput.x * 3f, _moveInput.x * 30f), deltaT * 7f);
        camRoot.localPosition = Vector3.Lerp(camRoot.localPosition, new Vector3(_moveInput.x * 0.03f, 0, 0), deltaT * 1f);
    }
}

public class CamFlightTps : Cam {
    Ride ride;
    JInput input;
	public Vector3 offset;
	
    float angX, angY;
    float t_look;

	public override void Init(Controllable _ctrl, JInput _input) {
        Debug.Log("??" + _ctrl.gameObject.name);
		base.Init(_ctrl, _input);
        ride = (Ride)_ctrl;
        input = _input;
		camRoot.gameObject.SetActive(true);
	}

    public override void UpdateCam(bool _isOnOrbit, Vector2 _moveInput, Vector2 _lookInput, float _delT) {
		var angVelzoom = ride.relAngVel;

        if (input.isLookEnable && input.isLookInputOn) {
            t_look = Mathf.Lerp(t_look, 1.1f, _delT * 3f);

            angX -= _lookInput.y * _delT * 300f;
            angY += _lookInput.x * _delT * 300f;
            angX = Mathf.Clamp(angX, -80f, 30f);
        } else {
            t_look = Mathf.Lerp(t_look, -0.1f, _delT * 3f);

            angX = Mathf.Lerp(angX, 0f, _delT * 3f);
            angY = Mathf.Lerp(angY, 0f, _delT * 3f);
        }
        angVelzoom *= -1;
        camRoot.localPosition = Vector3.Lerp(new Vector3(angVelzoom.y * 8f, offset.y + angVelzoom.x * -3f, offset.z), (camRoot.localRotation * offset), t_look);
		camRoot.rotation = Quaternion.LookRotation(ride.tr.position + ride.tr.forward * 100f - camRoot.position, ride.tr.up) * Quaternion.Euler(0, 0, angVelzoom.y * 10f) * Quaternion.Euler(angX, angY, 0f);
        UpdateShake(_delT);
    }
}

public class CamHumanFps : Cam {
}

public class CamHumanTps : Cam {
    public Pawn pawn;
    public Transform pawnTr;
    public Vector3 offset;
    public float angX;

    public override void UpdateCam(bool _isOnOrbit, Vector2 _moveInput, Vector2 _lookInput, float deltaT) {
        angX -= _lookInput.y * 5f;
        angX = Mathf.Clamp(angX, -60f, 60f);

        camRoot.localPosition = Vector3.Lerp(camRoot.localPosition, Quaternion.Euler(angX, 0, 0) * offset, deltaT * 10f);

		camRoot.rotation = Quaternion.LookRotation(pawnTr.position + pawnTr.up * offset.y + pawnTr.right * offset.x - camRoot.position, pawnTr.up);
    }
}

public class CamHumanTopDown : Cam {
}
