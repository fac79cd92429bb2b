using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Arrow pointing from the local controllable toward the safe zone's center, with the distance
/// left to the zone's edge.
/// </summary>
public class UiCompass : MonoBehaviour {
	public static UiCompass ins;

	[SerializeField]	GameObject		root;
	[SerializeField]	RectTransform	rt_arrow;
	[SerializeField]	Text			txt_distance;

	Controllable	ctrl;

	void Awake () {
		ins = this;
		root.SetActive(false);
		enabled = false;
	}

	public void Init (Controllable _ctrl, bool _isOn) {
		ctrl = _ctrl;
		Toggle(_isOn);
	}

	public void Toggle (bool _isOn) {
		root.SetActive(_isOn);
		enabled = _isOn;
	}

	void Update () {
		// SaftyZone may hold a compass other than ins, so a compass not inited follows the local
		// controllable.
		if (ctrl == null && GameManager.ins) { ctrl = GameManager.ins.localCtrl; }
		if (ctrl == null || SaftyZone.ins == null) { return; }

		Vector3 toZone_ = SaftyZone.ins.tr.position - ctrl.tr.position;
		toZone_.y = 0;
		Vector3 fwd_ = ctrl.tr.forward;
		fwd_.y = 0;
		// Angle of the zone relative to where the controllable faces; positive is to the right.
		float ang_ = Vector3.Angle(fwd_, toZone_);
		if (Vector3.Cross(fwd_, toZone_).y < 0) { ang_ = -ang_; }
		rt_arrow.localEulerAngles = new Vector3(0, 0, -ang_);

		float distToEdge_ = toZone_.magnitude - SaftyZone.ins.radius;
		if (distToEdge_ <= 0) {
			txt_distance.text = JLang.Get("In safe zone", "안전지대 안");
		} else {
			int m_ = Mathf.CeilToInt(distToEdge_);
			txt_distance.text = JLang.Get("Safe zone " + m_ + "m", "안전지대까지 " + m_ + "m");
		}
	}
}
