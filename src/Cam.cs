using UnityEngine;

/// <summary>
/// Camera rig base. camRoot is the rig that subclasses place each frame; camTr is the camera under
/// it, which this class offsets by a random shake (shakePosFactor units, shakeAngFactor degrees)
/// and by the weapon recoil set through SetRecoil, which eases back to none over time.
/// </summary>
public class Cam : MonoBehaviour {
	public Transform	camRoot;
	public Transform	camTr;
	public Camera		cam;

	[SerializeField] protected float	shakePosFactor;
	[SerializeField] protected float	shakeAngFactor;
	[SerializeField] protected float	shakeInterval	= 0.02f;
	[SerializeField] protected float	shakeDamp		= 30f;
	[SerializeField] protected float	recoilDamp		= 8f;

	Quaternion	recoil = Quaternion.identity;
	Vector3		randPos, randAng;
	Vector3		shakePos, shakeAng;
	float		t_shake;

	bool		isInitPoseSaved;
	Vector3		initLocalPos;
	Quaternion	initLocalRot;

	/// <summary>
	/// Called when a controllable takes this camera; starts without shake or recoil from the
	/// camera's pose as set up in the rig.
	/// </summary>
	public virtual void Init(Controllable _ctrl, JInput _input) {
		if (!isInitPoseSaved) {
			initLocalPos	= camTr.localPosition;
			initLocalRot	= camTr.localRotation;
			isInitPoseSaved	= true;
		}

		recoil		= Quaternion.identity;
		randPos		= randAng = shakePos = shakeAng = Vector3.zero;
		t_shake		= 0f;
		camTr.localPosition	= initLocalPos;
		camTr.localRotation	= initLocalRot;
	}

	/// <summary>
	/// The base rig leaves camRoot to its owner (the first-person pawn moves it) and only applies
	/// shake and recoil.
	/// </summary>
	public virtual void UpdateCam(bool _isOnOrbit, Vector2 _moveInput, Vector2 _lookInput, float _delT) {
		UpdateShake(_delT);
	}

	/// <summary>
	/// Kick for this frame; the weapon sets it every frame while its recoil curve plays.
	/// </summary>
	public void SetRecoil(Quaternion _recoil) {
		recoil = _recoil;
	}

	/// <summary>
	/// Picks a new random shake target every shakeInterval seconds and eases toward it; the recoil
	/// eases back to none at recoilDamp.
	/// </summary>
	protected void UpdateShake(float _delT) {
		if (!isInitPoseSaved) return;

		t_shake += _delT;
		if (t_shake > shakeInterval) {
			t_shake	= 0f;
			randPos	= Random.insideUnitSphere * shakePosFactor;
			randAng	= Random.insideUnitSphere * shakeAngFactor;
		}
		float k_ = Mathf.Clamp01(_delT * shakeDamp);
		shakePos = Vector3.Lerp(shakePos, randPos, k_);
		shakeAng = Vector3.Lerp(shakeAng, randAng, k_);

		camTr.localPosition	= initLocalPos + shakePos;
		camTr.localRotation	= initLocalRot * recoil * Quaternion.Euler(shakeAng);

		recoil = Quaternion.Lerp(recoil, Quaternion.identity, Mathf.Clamp01(_delT * recoilDamp));
	}
}
