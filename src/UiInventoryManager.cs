/*
 * Drives an equipment inventory panel for the first pawn in User.ins.s.pawnSs. OnShortcutChanged
 * draws one shortcut row per slot from that pawn's thingSs. Expand fills a scroll list with the
 * owned items that fit one slot, and keeps siSsInList in the same order as the rows. OnItemChanged
 * takes uiScroll.idx, shows a pooled 3D model of that item and fills curSiS and curUiadd. The
 * equip, sell and upgrade handlers then act on curSiS. Shirink plays the opening transition in
 * reverse and returns the preview model to the pool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UiInventoryManager : MonoBehaviour {

	// UI
	[SerializeField]
	private CanvasGroup cg;
	[SerializeField]
	private CanvasGroup cg_eqList;
	[SerializeField]
	private CanvasGroup cg_Expansion;
	[SerializeField]
	private UiTitleMain uiTitleMain;
	[SerializeField]
	private UiCharacterManager uiCharacter;
	[SerializeField]
	private UiActorDescriptionManager uiAdM;
	[SerializeField]
	private UiUpgrade uiUpgrade;
	[SerializeField]
	private UiDragPanel uiDragPn;
	[SerializeField]
	private UiDragPanel uiDragPn_3dview;
	[SerializeField]
	private RectTransform rt;
	[SerializeField]
	private RectTransform rt_equipList;
	[SerializeField]
	private UiScroll uiScroll;
	[SerializeField]
	private Transform p_li;
	[SerializeField]
	private ObjectViewer3D objViewer;
	[SerializeField]
	private Controllable ctrl;
	[SerializeField]
	private Sprite spr_forEmptySlot;
	[SerializeField]
	private Button btn_upgrade;
	[SerializeField]
	private Button btn_sell;

	// 3DView
	[SerializeField]
	private Transform camTr;
	[SerializeField]
	private Transform camFromTr;
	[SerializeField]
	private Transform camToTr;
	[SerializeField]
	private List<CanvasGroup> go_shortCuts;
	private bool isUiInventoryShown;
	/// <summary>
	/// Makes the opening transition in Expand play once. Shirink clears it, so the next Expand
	/// animates again.
	/// </summary>
	private bool isAlreadyExpanded;
	/// <summary>
	/// Slot being edited. Only OnClikc_change sets it; UpdateExpandedList and OnClick_equip read
	/// it.
	/// </summary>
	private int slotIdx;
	/// <summary>
	/// Row last picked in OnItemChanged. It is reused when the list is rebuilt without jumping to
	/// the equipped item.
	/// </summary>
	private int selectedLiIdx;
	/// <summary>
	/// Pooled preview model now on display. It goes back to the pool before it is replaced, and in
	/// Shirink.
	/// </summary>
	private Transform last3DEqup;
	/// <summary>
	/// Matches the scroll rows one to one: entry i is the item behind row i.
	/// </summary>
	private List<SlotItemS> siSsInList = new List<SlotItemS>();
	private SlotItemS curSiS;
	private UiActorDescription.Data curUiadd;
	private List<SlotItemS> userThings;
	[HideInInspector]public bool isShown;
	[HideInInspector]public bool isExpanded;

	private void OnEnable() {
		// The handler is added on every enable, so the removal in OnDisable keeps it from being
		// attached twice.
		FindObjectOfType<User>().onThingSsChanged += OnShortcutChanged;
	}
	private void OnDisable() {
		User.ins.onThingSsChanged -= OnShortcutChanged;
	}

	private IEnumerator Start() {
		// Hides the row template so that only its clones appear in the list.
		p_li.gameObject.SetActive(false);
		yield return null;
		// Set up slot items
		Pawn pawn = (Pawn)ctrl;
		pawn.s = User.ins.s.pawnSs[0];
		OnShortcutChanged ();
	}

	public void Show() {
		isShown = true;
		cg.alpha = 0f;
		gameObject.SetActive (true);
		// Cancelling first stops a running Hide, including its delayed deactivation, from shutting
		// the panel after it fades back in.
		LeanTween.cancel(gameObject);
		LeanTween.value(gameObject, t => {
			cg.alpha = t;
		}, 0f, 1f, .5f);
	}
	public void Hide() {
		isShown = false;
		LeanTween.cancel(gameObject);
		LeanTween.value(gameObject, t => {
			cg.alpha = t;
		}, 1f, 0f, .5f);
		// Deactivates the panel at the same moment the .5 s fade ends.
		LeanTween.delayedCall(gameObject, .5f, ()=> {
			gameObject.SetActive (false);
		});
	}

	public void UpdateExpandedList() {
		// Rebuilds the list for the current slot. It keeps the last picked row instead of
		// selecting the equipped item.
		Expand (slotIdx, false);
	}
	public void Expand(int _slotIdx, bool _isSelectEquipedSiS = true) {
		isExpanded = true;
		userThings = User.ins.s.pawnSs[0].thingSs; // 맨 앞에 무조건 적이 인벤토리임.

		// First call only: hides the title and character views and opens the 3D viewer. Over .2 s
		// it slides rt from x 0 to 180 and moves the camera from camFromTr to camToTr. The list
		// fades in after a .1 s delay, and input is enabled after 1 s.
		if (!isAlreadyExpanded) {
			isAlreadyExpanded = true;
			LeanTween.cancel(gameObject);
			uiTitleMain.Hide (true);
			uiCharacter.Hide ();
			objViewer.Show (null, uiDragPn_3dview, 1f, -30f);
			uiDragPn.gameObject.SetActive (true);
			cg_eqList.alpha = 0;
			cg_Expansion.alpha = 0;
			cg_eqList.gameObject.SetActive (true);
			cg_Expansion.gameObject.SetActive (true);
			LeanTween.value (gameObject, t => {
				rt.anchoredPosition = Vector2.Lerp (new Vector2 (0f, 0f), new Vector2 (180f, 0f), t);
				cg_Expansion.alpha = t;
				camTr.position = Vector3.Lerp (camFromTr.position, camToTr.position, t);
				camTr.rotation = Quaternion.Lerp (camFromTr.rotation, camToTr.rotation, t);
			}, 0f, 1f, .2f).setEaseInQuint ();
			LeanTween.value (gameObject, t => {
				cg_eqList.alpha = t;
			}, 0f, 1f, .25f).setEaseInSine().setDelay (.1f);
			LeanTween.delayedCall (gameObject, 1f, () => {
				cg_eqList.interactable = true;
				cg_eqList.blocksRaycasts = true;
				cg_Expansion.interactable = true;
				cg_Expansion.blocksRaycasts = true;
			});
		}
			
		// Highlight/dim buttons
		for( int no = 0 ; no < go_shortCuts.Count ; no++ ) {
			CanvasGroup cg_ = go_shortCuts[ no ];
			if( no != _slotIdx ) { cg_.alpha = .25f; }
			else { cg_.alpha = 1f; }
		}

		// Set positions
		Vector3 pos = go_shortCuts[ _slotIdx ].transform.position;
		// Places the list 250 units left of the shortcut, scaled by the resolution ratio. With a
		// ratio of 1.5 the offset is 375.
		rt_equipList.position = new Vector3( pos.x - 250f*App.ins.resolutionRatio, pos.y, pos.z );

		// Set items
		uiScroll.ClearAll();
		siSsInList.Clear();
		// Keeps only the items whose slotType equals the type of ctrl's slot at _slotIdx, in
		// thingSs order.
		List<SlotItemS> siSs_ = userThings.FindAll( x => x.p.slotType == ctrl.slots[ _slotIdx ].type );
		for( int i = 0 ; i < siSs_.Count ; i++ ) {
			SlotItemS siS = siSs_[ i ];
			Transform tr = Instantiate<Transform>( p_li );
			// Finds the grade entry whose enum value equals skinS.gr. Its color tints the icon and
			// all three texts.
			GradeInfo gi = GameInfo.ins.grades.Find( x => (int)x.grade == siSs_[ i ].skinS.gr );
			Image img_icon = tr.Find("img_icon").GetComponent<Image>();
			img_icon.color = gi.color;
			Text txt_grade = tr.Find("txt_grade").GetComponent<Text>();
			txt_grade.color = gi.color;
			Text txt_name = tr.Find("txt_name").GetComponent<Text>();
			txt_name.color = gi.color;
			Text txt_quantity = tr.Find("txt_quantity").GetComponent<Text>();
			txt_quantity.color = gi.color;
			bool isHighlighted = siS.isNew;
			// The upgrade badge shows when the item allows upgrading and the stack holds more than
			// one.
			bool isUpgradable = siSs_[ i ].p.canUpgrade && siSs_[ i ].q > 1;
			if( siSs_[ i ].p == null ) {
				siS.p = Resources.Load<SlotItem>( siSs_[ i ].path );
			}

			// Set
			tr.gameObject.name = i.ToString();
			tr.gameObject.SetActive( true );
			tr.Find("icons").Find("img_new").gameObject.SetActive( isHighlighted );
			tr.Find("icons").Find("img_upgrade").gameObject.SetActive( isUpgradable );
			img_icon.sprite = siS.p.icon;
			txt_grade.text = JLang.ToStr( gi.name ) + " " + siS.l;
			txt_name.text = JLang.ToStr( siS.p.fullName );
			txt_quantity.text = "X" + siSs_[ i ].q;
			uiScroll.AddItem( tr );
			// Added right after the row, so row index and list index stay equal.
			siSsInList.Add( siSs_[ i ] );
		}

		if( _isSelectEquipedSiS ) {
			// Selects the row of the item already in this slot. If there is none, nothing is
			// selected.
			SlotItemS siSSelected = siSs_.Find( x => x.slot == _slotIdx );
			// Selecte item
			if( siSSelected != null ) {
				uiScroll.Select( siSs_.IndexOf( siSSelected ) );
			}
		} else {
			// After a rebuild the list may be one row shorter, for example when a sale removed the
			// last unit. With 5 rows, index 5 steps back to 4.
			if( selectedLiIdx >= uiScroll.tr_lis.Count ) { selectedLiIdx--; }
			uiScroll.Select( selectedLiIdx );
			OnShortcutChanged ();
		}
	}
	/// <summary>
	/// Plays the opening tween in reverse, t running from 1 to 0, so the panel slides back and the
	/// camera returns to camFromTr.
	/// </summary>
	public void Shirink () {
		isExpanded = false;
		LeanTween.cancel(gameObject);
		uiTitleMain.Show (true);
		uiCharacter.Show (false);
		objViewer.Hide ();
		uiDragPn.gameObject.SetActive (false);
		isAlreadyExpanded = false;
		cg_Expansion.interactable = false;
		Vector3 pos = rt_equipList.position;

		LeanTween.value (gameObject, t => {
			rt.anchoredPosition = Vector2.Lerp (new Vector2 (0f, 0f), new Vector2 (180f, 0f), t);
			cg_Expansion.alpha = t;
			cg_eqList.alpha = t;
			camTr.position = Vector3.Lerp (camFromTr.position, camToTr.position, t);
			camTr.rotation = Quaternion.Lerp (camFromTr.rotation, camToTr.rotation, t);
		}, 1f, 0f, .3f).setEaseOutQuint ();
		for( int i = 0 ; i < go_shortCuts.Count ; i++ ) {
			CanvasGroup cg_ = go_shortCuts[ i ];
			// Lerp(1, .25, t) with t falling to 0 ends every shortcut at full alpha.
			LeanTween.value (gameObject, t => {
				cg_.alpha = Mathf.Lerp(1f, .25f, t);
			}, 1f, 0f, .3f).setEaseOutQuint ();
		}
		// Waits 1 s, long past the .3 s fade, before deactivating the panels.
		LeanTween.delayedCall (gameObject, 1f, () => {
			cg_eqList.gameObject.SetActive (false);
			cg_Expansion.gameObject.SetActive (false);
		});
		if( last3DEqup ) {
			// Pool=true
			PoolManager.ins.ReturnObjToPool(last3DEqup);
		}
		last3DEqup = null;
	}
	/// <summary>
	/// Loads any missing SlotItem asset from its path, then redraws each shortcut from the item
	/// whose slot equals its index. The new badge shows if any item of the shortcut's slot type is
	/// new. The upgrade badge shows if any upgradable item of the same type has more than one unit.
	/// </summary>
	public void OnShortcutChanged() {
		PawnS ps = User.ins.s.pawnSs[0];
		for( int i = 0 ; i < ps.thingSs.Count ; i++ ) {
			if( !ps.thingSs[ i ].p ) {
				ps.thingSs [ i ].p = Resources.Load<SlotItem> (ps.thingSs [ i ].path);
			}
		}

		// Compare with current state
		for( int i = 0 ; i < go_shortCuts.Count ; i++ ) {
			Transform sc = go_shortCuts[ i ].transform;
			// Find returns the first match, so only one item can show per shortcut.
			SlotItemS siS_ = ps.thingSs.Find( x => x.slot == i );
			Image img_icon = sc.Find( "img_icon" ).GetComponent<Image>();
			Text txt_grade = sc.Find( "txt_grade" ).GetComponent<Text>();
			Text txt_name = sc.Find( "txt_name" ).GetComponent<Text>();

			// Apply
			if( siS_ == null ) {
				img_icon.sprite = spr_forEmptySlot;
				txt_grade.text = string.Empty;
				txt_name.text = JLang.Get( "Empty", "비어있음" );
				img_icon.color = new Color( 1f, 1f, 1f, .3f );
				txt_name.color = new Color( 1f, 1f, 1f, .3f );
				sc.Find( "icons" ).Find( "img_new" ).gameObject.SetActive( false );
				sc.Find( "icons" ).Find( "img_upgrade" ).gameObject.SetActive( false );
			} else {
				Slot.Type slotType_ = siS_.p.slotType;
				GradeInfo gi = GameInfo.ins.grades.Find( x => (int)x.grade == siS_.skinS.gr );
				SlotItemS siS_new = ps.thingSs.Find( x => x.p.slotType == ctrl.slots[ i ].type && x.isNew );	// Has new item?
				SlotItemS siS_upgradable = ps.thingSs.Find( x => x.p.canUpgrade && x.p.slotType == slotType_ && x.q > 1 ); // Available to upgrade?
				img_icon.color = gi.color;
				txt_grade.color = gi.color;
				txt_name.color = gi.color;
				img_icon.sprite = siS_.p.icon;
				txt_grade.text = JLang.ToStr( gi.name ) + " " + siS_.l;
				txt_name.text = JLang.ToStr( siS_.p.fullName );
				sc.Find( "icons" ).Find( "img_new" ).gameObject.SetActive( siS_new != null );
				sc.Find( "icons" ).Find( "img_upgrade" ).gameObject.SetActive( siS_upgradable != null );
			}
		}
	}
	/// <summary>
	/// Stores the chosen index. For that row it loads the preview, the description and the buttons;
	/// every other row loses its highlight.
	/// </summary>
	public void OnItemChanged() {
		int idx = (int)uiScroll.idx;
		selectedLiIdx = idx;
		for( int i = 0 ; i < uiScroll.tr_lis.Count ; i++ ) {
			Transform tr = uiScroll.tr_lis[ i ];
			if( i == idx ) {
				SlotItemS siS = siSsInList[ idx ];
				SlotItem siSi = Resources.Load<SlotItem>(siS.path);
				bool isUpgradable = siSi.canUpgrade && siS.q > 1;
				// Sell appears when another item of this slot type is owned, the stack holds more
				// than one, or the item is a consumable. A lone non-consumable item of its type
				// gets no sell button.
				bool hasMoreThanOne = userThings.Count( x => x.p.slotType == siSi.slotType ) > 1 || 
				                      siS.q > 1 || siSi.slotType == Slot.Type.Consumable;
				if( siS.p == null ) {
					siS.p = Resources.Load<SlotItem>( siS.path );
				}
				// The model is loaded from Resources as "SIH/" plus the item name plus "_v". It
				// rises from 1.6 to 0.1 below the spawn root over .3 s and turns 30 degrees per
				// second.
				Transform slotItemModel = Resources.Load<Transform>( "SIH/" + siS.p.name + "_v" );
				Transform insTr = PoolManager.ins.GetObjectFromPool( slotItemModel, objViewer.root_spawn.position 
				                                                   + new Vector3( -.3f, -1.5f, 0f ), objViewer.root_spawn.rotation );
				insTr.localRotation = slotItemModel.rotation;
				LeanTween.value( insTr.gameObject, t => {
					insTr.position = Vector3.Lerp( objViewer.root_spawn.position + new Vector3( -.3f, -1.6f, 0f ),
					                               objViewer.root_spawn.position + new Vector3( -.3f, -.1f, 0f ), t );
					insTr.rotation = insTr.rotation * Quaternion.Euler( 0f, -30f*Time.deltaTime, 0f );
				}, 0f, 1f, .3f ).setEaseOutQuint();
				Skin skin = GameInfo.GetSkinPrefab( siS.skinS.na );
				if( skin != null ) {
					insTr.GetComponent<TestSkinTexMerge>().ApplySkinMat( skin, (Grade)siS.skinS.gr );
				}
				objViewer.ChangeTargetTr( insTr, uiDragPn_3dview, 1f, -30f );
				if( last3DEqup ) {
					// Pool=true
					PoolManager.ins.ReturnObjToPool(last3DEqup);
				}
				last3DEqup = insTr;
				curSiS = siS;
				curSiS.p.s = curSiS;
				// Clears the options applied before, so a new selection does not add to those of
				// an earlier one. The skin then applies options for the current grade and level.
				if( curSiS.p.opts_applied != null ) curSiS.p.opts_applied.Clear();
				skin.ApplyOptionsTo( curSiS.p, curSiS.skinS.gr, curSiS.skinS.l );				// Set from SlotItemS
				curSiS.p.SetS( ctrl, curSiS, curSiS.skinS );
				// Price is 50 divided by packUnit, times grade plus one. With packUnit 10 and
				// grade 2 that gives 15.
				skin.priceR.i = 50f / curSiS.p.packUnit * ( curSiS.skinS.gr + 1f );				// Change price into item's packUnit
				skin.priceR.f = 1.8f;
				// curUiadd is kept because OnClick_upgrade passes it on.
				curUiadd = curSiS.p.uiAd.GetData( skin, curSiS.skinS, curSiS.p, ctrl, (Grade)curSiS.skinS.gr, curSiS.l );
				uiAdM.Apply( curUiadd );
				tr.Find( "img_hl" ).gameObject.SetActive( true );
				btn_upgrade.gameObject.SetActive( isUpgradable );
				btn_sell.gameObject.SetActive( hasMoreThanOne );
			} else {
				tr.Find( "img_hl" ).gameObject.SetActive( false );
			}
		}
	}
	public void OnClikc_change( int _idx ) {
		slotIdx = _idx;
		// Opens the list with the item equipped in that slot selected.
		Expand( _idx );
	}
	// OnClick callback
	public void OnClick_equip() {
		Pawn pawn = (Pawn)ctrl;
		for( int i = 0 ; i < pawn.s.thingSs.Count ; i++ ) {
			SlotItemS siS_ = pawn.s.thingSs[ i ];
			// Compares by reference. Only WeaponA items are also handed to ctrl.UseSlotItem at
			// once.
			if( siS_ == curSiS ) {
				siS_.slot = slotIdx;
				switch( siS_.p.slotType ) {
				case Slot.Type.WeaponA:
					print (siS_.path + "/" + siS_.slot);
					ctrl.UseSlotItem( siS_ );
					break;
				}
			} else if( siS_.slot == slotIdx ) {
				siS_.slot = 1000;													// Set not to use.
			}
		}
		// Redraws the shortcuts, closes the list and saves, in that order.
		OnShortcutChanged ();
		Shirink ();
		User.ins.SaveAllAndSync();
	}
	public void OnClick_sell() {
		// Remove current item.
		Pawn pawn = (Pawn)ctrl;
		// Pays the shown price, for an item still owned.
		if( !pawn.s.thingSs.Contains( curSiS ) ) { return; }
		// Adds the price shown in the description panel. A stack loses one unit; a single item is
		// removed, so 3 becomes 2.
		User.ins.AddGold( uiAdM.sellPrice );
		if( curSiS.q > 1 ) {
			curSiS.q--;
		} else {
			pawn.s.thingSs.Remove( curSiS );
		}
		// Rebuilding keeps the stored index, and OnItemChanged then reloads the selection and
		// buttons.
		UpdateExpandedList ();
		OnItemChanged ();
		User.ins.SaveAllAndSync ();
	}
	public void OnClick_upgrade() {
		// Relies on curUiadd and curSiS from the last OnItemChanged.
		uiUpgrade.Show( curUiadd, curSiS );
	}
	public void OnClick_li(Button _btn) {
		int idx = int.Parse(_btn.name);
		uiScroll.Select( idx );
	}
}
