using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One buff icon: the buff's sprite and color, and the seconds left counting down.
/// </summary>
public class UiBuffIcon : MonoBehaviour {
	[SerializeField]	Image	img_icon;
	[SerializeField]	Text	txt_remainT;

	[HideInInspector]	public Buff	buff;
	float	remainT;

	public void Init (Buff _buff, float _remainT) {
		buff = _buff;
		img_icon.sprite = _buff.spr_icon;
		img_icon.color = _buff.color;
		UpdateUi(_remainT);
	}

	/// <summary>
	/// Restarts the countdown from _remainT, as when the same buff is applied again.
	/// </summary>
	public void UpdateUi (float _remainT) {
		remainT = _remainT;
		txt_remainT.text = Mathf.CeilToInt(remainT).ToString();
	}

	void Update () {
		if (remainT <= 0) { return; }
		remainT = Mathf.Max(0, remainT - Time.deltaTime);
		txt_remainT.text = Mathf.CeilToInt(remainT).ToString();
	}
}
