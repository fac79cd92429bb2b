/*
 * Drives a lock-on reticle: every 0.1 s it looks for an enemy mark whose losAng is under 15,
 * tracks it while progress climbs to 1, then locks on and publishes the target actor. LateUpdate
 * runs the three states, beeping faster as progress grows, flickering the triangle line and
 * keeping the reticle over the target. The enemy list and lockedOnActor are static, so every
 * instance shares them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LockOnMark : MonoBehaviour {
	
	[SerializeField]
	Transform root_lockOnMark;
	[SerializeField]
	Text txt_lockOnInfo;
	[SerializeField]
	AudioClip ac_progress;
	[SerializeField]
	AudioClip ac_lockedOn;
	/// <summary>
	/// When several entries qualify, UpdateFindTarget takes the last one whose losAng is under 15.
	/// </summary>
	public static List<UiMark> uiMark_enemies = new List<UiMark>();
	public State state;
	public enum State {
		Deactivated, Activated, LockedOn
	}
	UiMark trackingUiMark;
	public static Actor lockedOnActor;
	public float progress {
		get {
			return _progress;
		}
		set {
			_progress = value;
		}
	}
	float _progress;
	AudioSource aSource;
	void Awake () {
		aSource = GetComponent<AudioSource>();
	}
	void Start () {
		// Both lines hang on the mark's root.
		line_circle = new JLine_circle(0.1f, new Color(0,1,0,.3f), root_lockOnMark, 40, 1.5f);
		// Activate and Deactivate use these lines, so they can only run after Start.
		line_lockOn = new JLine_triangle(0.15f, new Color(1,0,0,1), root_lockOnMark, 1f);
	}
	public void Activate(UiMark _uiMark) {
		
		state = State.Activated;
		trackingUiMark = _uiMark;
		camTr = UiMarkManager.ins.cam.transform; // the mark is placed from the local camera
		progress = 0;
		t = 0;
		line_circle.SetWidth(0.1f);
		line_lockOn.SetWidth(0.15f);
		line_circle.SetColor(new Color(1,0,0,1));
		root_lockOnMark.gameObject.SetActive(false);
	}
	public void Deactivate () {
		LeanTween.cancel(gameObject);
		state = State.Deactivated;
		line_circle.SetWidth(0.1f);
		line_lockOn.SetWidth(0.15f);
		line_circle.SetColor(new Color(0,1,0,.3f));
		root_lockOnMark.gameObject.SetActive(false);
	}
	/// <summary>
	/// The state changes at once, but the text, line widths, sound and lockedOnActor are set 0.4 s
	/// later; a Deactivate inside that window cancels the call through LeanTween.cancel.
	/// </summary>
	public void LockedOn () {
		state = State.LockedOn;
		LeanTween.delayedCall(gameObject, 0.4f, ()=>{
			txt_lockOnInfo.text = "Locked On";
			line_circle.SetWidth(0.15f);
			line_lockOn.SetWidth(0.35f);
			aSource.PlayOneShot(ac_lockedOn);
			lockedOnActor = trackingUiMark.uiMarkCtrl.actor;
		});
	}
	float t;
	float t_findTarget;
	JLine_circle line_circle;
	JLine_triangle line_lockOn;
	public Canvas canvas;
	public Transform ctrl;
	public Transform camTr;
	public JLine jline;
	void LateUpdate () {
		t_findTarget += Time.deltaTime;
		if (t_findTarget > .1f) {
			t_findTarget = 0;
			UpdateFindTarget(.1f);
		}
		switch (state) {
		case State.Deactivated:
			break;
		case State.Activated:
			if (trackingUiMark.targetTr == null) {
				Deactivate();
				return;
			}
			// Beep rate scales with progress: at 0, t reaches 1 after about 1 s; at 1, after about
			// 1/7 s.
			t += Mathf.Lerp(1, 7, progress)*Time.deltaTime;
			if (t > 1) {
			t = 0;
				LeanTween.cancel(gameObject);
				aSource.PlayOneShot(ac_progress);
				// Lerp clamps its factor, so the triangle hides after 0.105 s at progress 0 and at
				// once from progress 0.7 up, then shows again 0.1 s later.
				LeanTween.delayedCall(gameObject, Mathf.Lerp(0.15f, 0, progress+.3f), ()=>{
					line_lockOn.lr.enabled = false;
				});
				LeanTween.delayedCall(gameObject, Mathf.Lerp(0.15f, 0, progress+.3f)+0.1f, ()=>{
					line_lockOn.lr.enabled = true;
				});
				if (progress >= 1) {
					LockedOn();
				}
			}
			DrawLockOnMark();
			break;
		case State.LockedOn:
			if (trackingUiMark.targetTr == null) {
				Deactivate();
				return;
			}
			DrawLockOnMark();
			break;
		}
		
	}
	void UpdateFindTarget (float deltaT) {
		if (state == State.Deactivated) {
			UiMark uiMark = null;
			for (int i = 0; i < uiMark_enemies.Count; i++) {
				if (uiMark_enemies[i].losAng < 15) {
					uiMark = uiMark_enemies[i];
				}
			}
			if (uiMark!=null)
				Activate(uiMark);
		} else {
			if (trackingUiMark.losAng < 15) {
				if (state == State.Activated) {
					// Each 0.1 s check adds 0.03, so 34 checks on target, about 3.4 s, reach the
					// cap of 1.
					progress += 3*0.01f;
					progress = Mathf.Min(progress, 1);
					txt_lockOnInfo.text = ((progress*100).ToString("0"))+"%";
				}
			} else {
				Deactivate();
			}
		}
	}
	void DrawLockOnMark () {
		root_lockOnMark.gameObject.SetActive(true);
		root_lockOnMark.position = GetCanvasPos(trackingUiMark.targetTr.position);
	}
	Vector3 GetCanvasPos (Vector3 pos) {
		// Puts the mark 35 units from the camera along the line toward the target, so it sits over
		// the target on screen whatever its distance.
		return camTr.position + (pos-camTr.position).normalized *35;
	}
	
}
