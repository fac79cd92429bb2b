/*
 * Places a canvas marker over a world target, with the method chosen by Mode. Awake caches screen
 * scale factors and disables the component. Init binds the camera and the controller's data and
 * then enables it, so Update runs only after Init. Each frame Update positions the marker if its
 * canvas group is visible. Every .2 s it also refreshes the distance text and health fill. OnHit
 * shows a hidden marker for 1.5 s and then fades it out.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class UiMark : MonoBehaviour {

	public enum Mode { Fps = 0, Flight = 1, Platformer2D = 2 };
	public enum Type { Ally = 0, Enemy = 1, Portal = 2, Objective = 3, Dialogue = 4, Quest = 5, QuestStarted = 6, Object = 7, EnemyTarget = 8, };
	/// <summary>
	/// Last angle, in Flight mode, between the local controller's forward and the direction to the
	/// target.
	/// </summary>
	public float losAng;
	/// <summary>
	/// UiMarkController.SetMark reads this on the prefab. When set, the marker goes only on objects
	/// tagged like the local player, or untagged.
	/// </summary>
	public bool isCheckTag;
	[SerializeField]
	protected bool isUseActorIcon;
	[SerializeField]
	protected bool isShownAlways;
	[SerializeField]
	protected bool isShownInOffLOS;
	[SerializeField]
	protected GameObject uiRootGo;
	[SerializeField]
	protected Text txt_targetName;
	[SerializeField]
	protected Text txt_distance;
	[SerializeField]
	protected Image img_icon;
	[SerializeField]
	protected Image img_hpBar;
	[SerializeField]
	protected Transform tr_normalMark;
	[SerializeField]
	protected Transform tr_dirMark;
	[HideInInspector]
	public UiMarkController uiMarkCtrl;
	[HideInInspector]
	public Transform targetTr;
	protected Controllable localCtrl;
	protected Transform localCtrlTr;
	protected Transform canvasTr;
	protected Transform camTr;
	protected Transform tr;
	protected Camera cam;
	protected CanvasGroup cg;
	protected Mode mode;
	protected float resolRatioInverseX;
	protected float resolRatioInverseY;
	protected float halfScreenW;
	protected float halfScreenH;
	protected float xLimit;
	protected float yLimit;
	/// <summary>
	/// Timer for the .2 s refresh of distance and health.
	/// </summary>
	protected float t;
	protected float markOffsetY;
	protected bool isEnemy = true;
	
	protected virtual void Awake() {
		tr = transform;
		if( uiRootGo )
			cg = uiRootGo.GetComponent<CanvasGroup>();
		// Squared scale for pixel offsets from the screen centre. At 1920 wide it is (1280/1920)²,
		// about 0.444.
		resolRatioInverseX = 1280f / Screen.width * ( 1280f / Screen.width );
		resolRatioInverseY = 720f / Screen.height * ( 720f / Screen.height );
		halfScreenW = Screen.width * .5f;
		halfScreenH = Screen.height * .5f;
		// Bounds used to pin off-screen markers to the edge in Fps mode.
		xLimit = 600f / App.ins.resolutionRatio;
		yLimit = 320f / App.ins.resolutionRatio;
		// Stays disabled until Init, so Update never runs before the camera and target are set.
		enabled = false;
	}
	public virtual void Init( Camera _cam, UiMarkController _uiMarkCtrl, Mode _mode ) {
		cam = _cam;
		camTr = cam.transform;
		localCtrl = GameManager.ins.localCtrl;
		mode = _mode;
		canvasTr = GetComponentInParent<Canvas>().transform;
		uiMarkCtrl = _uiMarkCtrl;
		markOffsetY = _uiMarkCtrl.markOffsetY;
		targetTr = _uiMarkCtrl.tr;
		img_icon.sprite = _uiMarkCtrl.icon;
		txt_targetName.text = _uiMarkCtrl.displayedName;
		if( cg != null ) {
			// A marker that is not always shown starts transparent, so Update does nothing until
			// OnHit reveals it.
			cg.alpha = ( isShownAlways ) ? 1f : 0f;
		}
		enabled = true;
	}
	// A destroyed mark leaves the lock-on's list.
	protected virtual void OnDestroy() {
		LockOnMark.uiMark_enemies.Remove( this );
	}
	public virtual void OnHit() {
		// Restarting on each hit starts the 1.5 s hold again.
		StopCoroutine( "IEnum_onHit" );
		StartCoroutine( "IEnum_onHit" );
	}
	protected virtual IEnumerator IEnum_onHit() {
		cg.alpha = 1f;
		yield return new WaitForSeconds( 1.5f );
		float t = 1f;
		while( t > 0f ) {
			// Alpha falls 2 per second, so the fade takes half a second.
			t -= Time.deltaTime * 2f;
			cg.alpha = t;
			yield return null;
		}
		cg.alpha = 0f;
	}
	protected virtual void Update() {
		if( cg.alpha <= .01f ) {
			return;
		}
		switch( mode ) {
		case Mode.Platformer2D:
			Vector3 s2p_ = cam.WorldToScreenPoint( targetTr.position + 
			                                       Vector3.up * markOffsetY );
			tr.localPosition = new Vector3( ( s2p_.x - halfScreenW ) * resolRatioInverseX, 
			                                ( s2p_.y - halfScreenH ) * resolRatioInverseY, 0f );
			if( uiMarkCtrl.hp != null ) {
				img_hpBar.fillAmount = uiMarkCtrl.hp.c / uiMarkCtrl.hp.m;
			}
			break;
		case Mode.Fps:
			if( isShownInOffLOS ) {
				Vector3 pos = cam.WorldToScreenPoint( targetTr.position + Vector3.up * markOffsetY );
				Vector3 v3 = new Vector3( ( pos.x - halfScreenW ) * resolRatioInverseX, 
				                          ( pos.y - halfScreenH ) * resolRatioInverseY, 0f ); // Default
				// A target behind the camera has its offset reversed and stretched to length 1000,
				// so the clamps below pin it to an edge.
				if( pos.z < 0f ) {
					v3 = v3.normalized * -1000f;
				}
				// Clamps while keeping direction. For (900, 300) with xLimit 600, the ratio is
				// 1/3, giving (600, 200).
				if( Mathf.Abs( v3.x ) > xLimit ) {
					float ratio = v3.y / v3.x;
					v3.x = Mathf.Clamp( v3.x, -xLimit, xLimit );
					v3.y = v3.x * ratio;
				}
				if( Mathf.Abs( v3.y ) > yLimit ) {
					float ratio = v3.x / v3.y;
					v3.y = Mathf.Clamp( v3.y, -yLimit, yLimit );
					v3.x = v3.y * ratio;
				}
				tr.localPosition = v3;
			} else {
				if( camTr.InverseTransformPoint( targetTr.position ).z >= 0f ) {
					Vector3 pos = cam.WorldToScreenPoint( targetTr.position + Vector3.up * markOffsetY );
					tr.localPosition = new Vector3( ( pos.x - halfScreenW ) * resolRatioInverseX, 
					                                ( pos.y - halfScreenH ) * resolRatioInverseY, 0f );
				} else {
					// With no off-screen display, a target behind the camera is moved 1000 units
					// up, out of view.
					tr.localPosition = Vector3.up * 1000f;
				}
			}
			break;
		case Mode.Flight:
			// #. Pre-processing
			if( targetTr == null ) {
				// A lost target removes an enemy mark from the lock-on list and destroys it.
				if( isEnemy ) {
					LockOnMark.uiMark_enemies.Remove ( this );
					Destroy( gameObject );
				}
				return;
			}
			if( cg.alpha <= .01f ) {
				return;
			}

			// #. Logic
			bool isTargetInLOS = false;
			Vector3 locPos = camTr.InverseTransformPoint( targetTr.position );
			losAng = Vector3.Angle( localCtrl.tr.forward, targetTr.position - localCtrl.tr.position );
			// In sight only if in front of the camera and within 18 degrees of the controller's
			// forward.
			isTargetInLOS = locPos.z > 0f && losAng < 18.0f;
			if( isTargetInLOS ) {
				// Projects a point 30 units along the camera-to-target ray into canvas space.
				Vector3 pos_ = camTr.position + ( targetTr.position - camTr.position ).normalized * 30f;
				tr.localPosition = canvasTr.InverseTransformPoint( pos_ );
				tr_normalMark.gameObject.SetActive ( true );
				tr_dirMark.gameObject.SetActive ( false );
				// Shares t with the text block below, so in sight the refresh can run twice in one
				// frame.
				t += Time.deltaTime;
				if( t < .2f ) {
					return;
				}
				t = 0f;
				if( isTargetInLOS ) {
					if( uiMarkCtrl.hp != null ) {
						img_hpBar.fillAmount = uiMarkCtrl.hp.c / uiMarkCtrl.hp.m;
					}
					if( txt_distance ) txt_distance.text = Vector3.Distance( targetTr.position, camTr.position ).ToString();
				}
			} else {
				Vector3 pos_ = camTr.position + ( targetTr.position - camTr.position ).normalized * 30f;
				pos_ = canvasTr.InverseTransformPoint( pos_ );
				// Out of sight, puts the arrow on a 290-unit circle toward the target and turns it
				// to face outward.
				tr.localPosition = new Vector3( pos_.x, pos_.y, 0f ).normalized * 290f;
				tr_dirMark.localRotation = Quaternion.LookRotation ( tr.localPosition - Vector3.zero ) * Quaternion.Euler( 0, 90, 90 );
				tr_normalMark.gameObject.SetActive ( false );
				tr_dirMark.gameObject.SetActive ( true );
			}
			break;
		}


		// Text
		t += Time.deltaTime;
		if( t < .2f ) { return; }
		t = 0f;
		if( txt_distance ) {
			// Distance is shown with one decimal place.
			txt_distance.text = Vector3.Distance( targetTr.position, camTr.position ).ToString( "0.0" );
		}
		if( img_hpBar && uiMarkCtrl.hp != null ) {
			img_hpBar.fillAmount = uiMarkCtrl.hp.c / uiMarkCtrl.hp.m;
		}
	}
}
