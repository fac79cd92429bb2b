using UnityEngine;

/// <summary>
/// Sits on a target object and creates, shows, hides and destroys its UiMark with it.
/// </summary>
public class UiMarkController : MonoBehaviour {
	
	public UiMark.Type type;
	public string displayedName;
	public float markOffsetY;
	[HideInInspector]
	public UiMark.Mode mode;
	[HideInInspector]
	public Transform tr;
	[HideInInspector]
	public Actor actor;
	[HideInInspector]
	public UiMark uiMark;
	[HideInInspector]
	public StatS hp;
	[HideInInspector]
	public Sprite icon;


	private void Awake() { 
		tr = transform;
		actor = GetComponentInParent<Actor>();
	}
	private void OnEnable() {
		if( uiMark ) {
			uiMark.gameObject.SetActive ( true );
		}
	}
	private void OnDisable() {
		if( uiMark ) {
			uiMark.gameObject.SetActive ( false );
		}
	}
	private void OnDestroy() {
		if( uiMark ) {
			Destroy ( uiMark.gameObject );
		}
	}
	public void Init( string _name, Sprite _icon ) { 
		icon = _icon;
		displayedName = _name; 
	}
	/// <summary>
	/// Returns null when there is no game manager, local controller or local camera yet
	/// (OnLocalCtrlSpawned sets the camera and marks every controller again). The local player gets no
	/// marker; others are allies if they share its tag, else enemies.
	/// </summary>
	public UiMark SetMark( bool _isShowAlways = false ) {
		if( !GameManager.ins ) { return null; }
		if( !GameManager.ins.localCtrl || !UiMarkManager.ins.cam ) { return null; }
		if( uiMark ) { Destroy( uiMark.gameObject ); }
		// Set ally mark
		if( actor is Controllable ) {
			Controllable ctrl = (Controllable)actor;
			// When isn't local player
			if( ctrl.isLocal == false ) { 
				hp = ctrl.hp; 
				// Determine type
				if( CompareTag( GameManager.ins.localCtrl.tag ) ) { 
					type = UiMark.Type.Ally;
				} else {
					type = UiMark.Type.Enemy;
				}
				// Allies stay marked when out of sight; enemies do not.
				bool isOutOfLOS_ = ( type == UiMark.Type.Ally ) ? true : false;
				uiMark = UiMarkManager.ins.AddUiMark( this, type, isOutOfLOS_ );
				ctrl.uiMark = uiMark;
				// In flight mode enemy marks join the lock-on's list.
				if( type == UiMark.Type.Enemy && uiMark && UiMarkManager.ins.mode == UiMark.Mode.Flight ) { LockOnMark.uiMark_enemies.Add( uiMark ); }
			}
		// Set objective mark
		} else {
			UiMark uiMarkPrefab_;
			UiMarkManager.ins.uiMarkPrefabs.TryGetValue( type, out uiMarkPrefab_ );
			bool isUsable_ = true;
			// Tag-checked marker types are placed only on objects sharing the local tag or
			// untagged; a type without a prefab gets no marker from AddUiMark.
			if( uiMarkPrefab_ && uiMarkPrefab_.isCheckTag ) {
				isUsable_ = ( CompareTag( GameManager.ins.localCtrl.tag ) ||
				             CompareTag( "Untagged" ) ) ? true : false;
			}
			if( isUsable_ == true ) {
				uiMark = UiMarkManager.ins.AddUiMark( this, type, _isShowAlways );
			}
		}
		return uiMark;
	}
}
