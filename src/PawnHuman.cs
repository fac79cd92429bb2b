/*
 * Drives a humanoid pawn tied to a Photon view. The owning client moves its rigidbody from input
 * and physics. Every other client only blends toward the pose streamed through
 * OnPhotonSerializeView and replays animation changes sent by RPC. SetState switches movement
 * speed, capsule size, field of view and the synced animation type, and the input handlers,
 * FixedUpdate's ground and water checks and the hit coroutine all call it. Equipping runs as an
 * unequip RPC followed by an equip RPC to all clients, so each copy rebuilds the held item from
 * its resource path. Damage goes to the hit pawn's owner, or to the master client for scene-owned
 * pawns, and that client broadcasts the new hp with Rpc_syncHp; hp at zero leads to Rpc_onDie and,
 * five seconds later, to the pawn being toggled off until Respawn.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Sirenix.OdinInspector;
using Newtonsoft.Json;

public class PawnHuman : Pawn {
    [FoldoutGroup("Fps")] public Transform fpsBody;
    [FoldoutGroup("Fps")] public Transform fpsMeshRoot;
    /// <summary>
    /// During swim, knockback and death the first-person camera root is snapped to the head
    /// transform below. In the default state it is blended toward the head or given a local offset.
    /// </summary>
    [FoldoutGroup("Fps")][SerializeField] Transform fpsCamRoot;
    [FoldoutGroup("Fps")][SerializeField] Transform fpsCamRoot_head;
    [FoldoutGroup("Fps")][SerializeField] Cam      fpsCam;

    [FoldoutGroup("Tps")][SerializeField] Cam      tpsCam;
    [FoldoutGroup("Tps")][SerializeField] Transform spine;
    /// <summary>
    /// Euler offset applied after UpdateSpine points the spine along -tr.right. Rpc_equip sets it
    /// to spineOffsetForGun for guns and melee, and back to (0,90,0) for the other item types.
    /// </summary>
    Vector3 spineOffset = new Vector3(0,90,0);
    public Transform headScreen;
    public BoxCollider shieldBoxCol;
    public AudioSource aSource_weapon;
    [SerializeField] Vector3 spineOffsetForGun;

    [FoldoutGroup("TopDown")][SerializeField] Cam topDownCam;

    #region for private variables
    //header
    [HideInInspector] public BodyHumanTps bodyHuman;
    [HideInInspector] public Water         water;
    /// <summary>
    /// Base rotation used while standing on a moving platform. ApplyInput rebuilds the yaw as
    /// tempRot times the platform's yaw change plus the accumulated lookX, and refreshes tempRot
    /// whenever the pawn is not riding a moving platform.
    /// </summary>
    Quaternion tempRot;
    [HideInInspector] public bool isOnAim;
    bool isCamUnderWater;
    bool isOnAir;
    bool isOnSwim;
    bool isOnCrouch;
    /// <summary>
    /// Set by IEnum_onHit during a stagger. While it is true, ApplyInput's default branch returns
    /// from the whole method, so movement, stamina, pitch, hp regen and the spine and first-person
    /// updates are all skipped for those frames.
    /// </summary>
    bool isLoseControl;
    /// <summary>
    /// Chosen per item type in Rpc_equip; it picks which of UpdateFpsBody's two default-state
    /// camera branches runs.
    /// </summary>
    bool isEquipHasFpsMesh;

    /// <summary>
    /// Seconds left before stamina can regenerate or a sprint can start. It is set to 5 when
    /// sprinting drains stamina to zero and counted down in ApplyInput.
    /// </summary>
    float t_exhausted = 0;
    StatS staminaRegen;
    StatS hpRegen;

    int id;
    /// <summary>
    /// platformTr is the surface under the latest ground cast. lastPlatformTr is the last surface
    /// FixedUpdate already set up, so the PlatformMoving lookup runs once per new surface rather
    /// than every step.
    /// </summary>
    Transform platformTr; Transform lastPlatformTr;
    /// <summary>
    /// When non-null, ApplyInput moves rg.position directly and counts yaw relative to the
    /// platform's own angle instead of setting a ground velocity.
    /// </summary>
    PlatformMoving movingPlatform;
    CapsuleCollider capsuleCol;
    /// <summary>
    /// Filled by FixedUpdate's ground cast and read later by ApplyInput, which tilts ground
    /// velocity by hit.normal, so its value can be one physics step old.
    /// </summary>
    RaycastHit hit;

    Controllable.State lastState = Controllable.State.Idle;

    //spine
    float lookTargetPosOffsetY;
    /// <summary>
    /// Look pitch in degrees. It is clamped to ±70 outside swimming, streamed to other clients, and
    /// bends the spine and the first-person body.
    /// </summary>
    [HideInInspector] public float lookAngX;

    /// <summary>
    /// Read from the animator every update. When true, ApplyInput takes velocity from the
    /// animation's deltaPosition, and UpdateSpine fades the spine and layer 1 weights toward zero.
    /// </summary>
    bool movedByRMotion = false;
    
    float startRot=0;
    float spineWeightFactor = 1;
    float layer1WeightFactor = 1;

    Vector3 posSmoothDamp;
    /// <summary>
    /// Target weight for animator layer 1, chosen per item in Rpc_equip and sent to late joiners by
    /// Rpc_requestSync. layer1WeightL is the smoothed value that is actually applied, after being
    /// multiplied by layer1WeightFactor.
    /// </summary>
    [HideInInspector] public float layer1Weight;
    float layer1WeightL;

    float lookX;

    /// <summary>
    /// t_forMelee and t_forGun grow every frame and are used directly as lerp factors, so a camera
    /// blend finishes soon after its branch starts. For example, t_forMelee grows by delT*5 and
    /// reaches 1 after 0.2 s.
    /// </summary>
    float t_forMelee;
    [HideInInspector] public float t_forGun;

    float t_forSprint;
    float t_swimSwitch;

    /// <summary>
    /// moveSpeedFactor comes from the current state (1, 0.8, 0.7, 0.5 or 1.5).
    /// moveSpeedFactor_byEquiped comes from the held item's mass. Ground speed and jump height use
    /// their product.
    /// </summary>
    float moveSpeedFactor = 1;
    float moveSpeedFactor_byEquiped = 1;
    float t_afterOnAir;

    float animMoveSpeed = 1;
    /// <summary>
    /// Pending wait started when Sprint is requested during a reload. Every SetState call stops it,
    /// so a newer state request cancels the deferred sprint.
    /// </summary>
    Coroutine co_setStateAfterReload;

    /// <summary>
    /// Throttle for remote copies: their animator is stepped by hand at most once per 0.07 s.
    /// </summary>
    float t_animUpdate=0;
    /// <summary>
    /// Scales look speed by the current field of view: Lerp(0.12, 1, fov*0.017). At fov 35 this
    /// gives 0.12 + 0.88*0.595 ≈ 0.64, and at the sprint fov of 55 it gives ≈ 0.94, so turning is
    /// slower while zoomed in.
    /// </summary>
    float lookSpeedFactor=1;

    VisibilityCheck_lod visivilityChecker;
    SlotItem equipedSi;
    /// <summary>
    /// Becomes true 0.5 s after Start. Until then, streamed rotations are not taken as
    /// interpolation targets, so a remote copy keeps the rotation it spawned with.
    /// </summary>
    bool flagForRotError;

    /// <summary>
    /// Time of the last jump or spawn. It gates landing detection (0.5 s), ground velocity control
    /// (0.2 s) and repeated jumps (0.5 s).
    /// </summary>
    float jumpTime;
    /// <summary>
    /// Vertical velocity recorded on each airborne physics step. On landing, a value below -15 is
    /// turned into fall damage.
    /// </summary>
    float lastVelYOnAir;
    /// <summary>
    /// Pitch target for the first-person mesh. At 60 or more, UpdateFpsBody hides the mesh, so
    /// setting it to 70 both lowers the arms and hides them.
    /// </summary>
    float fpsMeshRootAngXTarget;
    float lerpedHeadPosY;
    float lerpedMoveX;
    Vector2 lerpedLook;

    //network sync
    Vector3    latestCorrectPos;
    Vector3    onUpdatePos;
    /// <summary>
    /// pos and rot are taken from the smoothed body in ApplyInput and are the values the owner
    /// streams. On receivers they are overwritten by the stream.
    /// </summary>
    Vector3    pos;
    Quaternion latestCorrectRot;
    Quaternion onUpdateRot;
    Quaternion rot = Quaternion.identity;
    float      fraction = 1;

    /// <summary>
    /// Last animation type applied by Rpc_syncType. UpdateSpine reads it: 10 is sent for Sprint, 13
    /// for Crouch, 15 for a living swimmer and 100 for knockback or death.
    /// </summary>
    int   type;
    float moveX;
    float moveY;
    float velY;
    float posY;
    #endregion

    /// <summary>
    /// Interpolation endpoints start at the rigidbody pose, so a remote copy has a valid target
    /// before its first packet arrives.
    /// </summary>
    protected override void Awake() {
        latestCorrectPos = rg.position;
        onUpdatePos      = rg.position;
        latestCorrectRot = rg.rotation;
        onUpdateRot      = rg.rotation;

        #region for awake
        base.Awake();

        anim              = GetComponentInChildren<Animator>();
        capsuleCol        = GetComponent<CapsuleCollider>();
        uiMarkCtrl        = GetComponentInChildren<UiMarkController>();
        visivilityChecker = GetComponentInChildren<VisibilityCheck_lod>();
        ai                = GetComponent<Ai>();

        bodyHuman = (BodyHumanTps)body;

        // In a room, the local pawn takes its data from the user's first pawn record. Remote
        // copies rebuild theirs from the JSON string passed as the first item of instantiation
        // data.
        if(PhotonNetwork.inRoom) {
            isLocal = IsLocal();

            if(isLocal) {
                s = User.ins.s.pawnSs[0];

                GameManager.ins.uiCtrls.Find(x => x.type==GameManager.CtrlType.humanFps).ui.Init(this, fpsCam, null);
            }
            else {
                s = JsonConvert.DeserializeObject<PawnS>((string)pView.instantiationData[0]);
            }

            SetState( Controllable.State.StandBy );
        }
        else {
            enabled = false;
            anim.enabled = true;

            rg.isKinematic = !pView.isMine;

            bodyHuman.SetMode(Body.Mode.View);
            SetState( Controllable.State.Relax );
        }
        #endregion
    }

    protected override void Start(){
        // The owner detaches the body so Update can smooth it toward the rigidbody; it uses
        // continuous collision for its fast-moving rigidbody.
        if(pView.isMine) {
            bodyHuman.tr.SetParent(null);
            jumpTime               = Time.time;
            rg.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;

            // A scene-owned pawn (a bot) gets its data set up at once, runs its AI and shows the
            // third-person body.
            if(pView.isSceneView) {
                OnSSetted();
                ai.enabled = true; //for test
                
                bodyHuman.SetMode(Body.Mode.Tps);
            }
            else {
                // A player's OnSSetted is called here only when no SlotItemReseter exists or its
                // object is inactive; in other cases this method does not call it.
                if(!SlotItemReseter.ins) {
                    OnSSetted();
                }
                //for test
                if(SlotItemReseter.ins && !SlotItemReseter.ins.gameObject.activeSelf) {
                    OnSSetted();
                }

                if(UiPlayer.ins) {
                    UiPlayer.ins.Init(this);
                }
                UiControl.ins.OnAfterCtrlSSetted();
                UiShortCutManager.ins.InitAllShortcuts(this);
                UiMarkManager.ins.OnLocalCtrlSpawned(fpsCam.cam, 10);

                fpsCamRoot.gameObject.SetActive(true);
                fpsCamRoot.GetComponentInChildren<CamEffect>().ToggleOn();
                anim.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            }
        }
        else {
            if(pView.isSceneView) {
                ai.enabled = true; //for test
            }
            else {
                ai.enabled = false;
            }

            OnSSetted();
            bodyHuman.SetMode(Body.Mode.Tps);
            headScreen.gameObject.SetActive(false);

            anim.cullingMode = AnimatorCullingMode.CullUpdateTransforms;
            rg.collisionDetectionMode = CollisionDetectionMode.Discrete;

            if(PhotonNetwork.inRoom) {
                pView.RPC("Rpc_requestSync", pView.owner, PhotonNetwork.player); //non-self pawnHuman
            }
        }

        // Gravity and dynamics belong to the owner only. Every other copy is kinematic and moved
        // by interpolation in Update.
        rg.useGravity  =  pView.isMine;
        rg.isKinematic = !pView.isMine;

        SetFaction(s.faction);

        if(GameManager.ins) {
            GameManager.ins.OnCtrlSpawn(this);
        }
        shieldBoxCol.gameObject.SetActive(false);
        tempRot = rg.rotation;
        // Starts the 0.5 s delay after which streamed rotations are accepted; see flagForRotError.
        LeanTween.delayedCall(gameObject, 0.5f, delegate(){
            flagForRotError = true;
        });
    }

    /// <summary>
    /// Returns every slot item to the pool after notifying it. The body is destroyed separately
    /// because Start detached it from the pawn, so it would not be destroyed with this object.
    /// </summary>
    public override void OnDestroy() {
        for(int a=0; a<slots.Count; a++){
            if(slots[a].si!=null){
                slots[a].si.OnRemovedFromSlot();
                slots[a].si.enabled=false;
                PoolManager.ins.ReturnObjToPool(slots[a].si.tr);
            }
        }

        if(GameManager.ins) {
            GameManager.ins.OnCtrlDestroyed(this);
        }
        if(bodyHuman) {
            Destroy(bodyHuman.gameObject);
        }
    }

    /// <summary>
    /// Builds the runtime data from s. It names the object, resolves item prefabs and owners,
    /// collects the options granted by the skin and by slot item skins, builds stats, and finally
    /// equips the starting item on the owner.
    /// </summary>
    public override void OnSSetted(){
        if(pView.isSceneView) {
            name = pView.isMine? "localAi" : "RemoteAi";
        }
        else {
            name = pView.isMine? "localPlayer" : "remotePlayer";
        }

        #region for setting thingPs
        // Item prefabs are loaded lazily from their resource path, only when the reference is
        // still empty.
        for(int a=0; a<s.thingSs.Count; a++) {
            if(s.thingSs[a].p==null) {
                s.thingSs[a].p = Resources.Load<SlotItem>(s.thingSs[a].path);
            }
            s.thingSs[a].owner = this;
        }
        #endregion

        #region for setting statSs
        // opts_applied is cleared and rebuilt on each call, so calling this method again (for
        // example after a data change) does not stack options.
        opts_applied.Clear();

        skin = GameInfo.GetSkinPrefab(s.skins[s.skinIdx].na);
        if(PhotonNetwork.inRoom) {
            pView.RPC("Rpc_setSkin", PhotonTargets.All, s.skins[s.skinIdx].na, s.skins[s.skinIdx].gr, s.skins[s.skinIdx].l);
        }
        else {
            Rpc_setSkin(s.skins[s.skinIdx].na, s.skins[s.skinIdx].gr, s.skins[s.skinIdx].l);
        }

        if(skin.options!=null){
            int skinGr_ = s.skins[s.skinIdx].gr;
            // The pawn skin's grade unlocks options by index: grade 2 keeps indices 0, 1 and 2
            // (index < gr+1), minus those flagged as self-only. These option objects are added as
            // they are.
            List<Option> opts = skin.options.FindAll( x => skin.options.IndexOf(x) < skinGr_+1 && !x.isApplySelfOnly );
            for(int a=0; a<opts.Count; a++){
                opts[a].optHolder     = skin;
                opts[a].optHolderSlotNo = -1000; //skin
                opts_applied.Add( opts[a] );
            }
        }

        // Only the local client places item instances in slots. Remote copies get theirs through
        // Rpc_equip.
        if(isLocal) {
            for(int a=0; a<slots.Count; a++) {
                SlotItemS sis = s.thingSs.Find(x=>x.slot==a);
                if(sis!=null) {
                    Skin skin_ = GameInfo.GetSkinPrefab(sis.skinS.na);
                    SlotItem si = slots[a].SetSlotItemInThisSlot(this, sis, null);

                    int skinGr_ = sis.skinS.gr;
                    if(skin_.options!=null){
                        // For item skins the cut-off is index < gr, so grade 2 keeps only indices
                        // 0 and 1, one fewer than the pawn skin rule. Holder and slot number are
                        // written on the prefab's option before a clone is stored.
                        List<Option> opts = skin_.options.FindAll( x => skin_.options.IndexOf(x) < skinGr_ && !x.isApplySelfOnly );
                        for(int a2=0; a2<opts.Count; a2++){                           
                            opts[a2].optHolder     = si;
                            opts[a2].optHolderSlotNo = a;
                            opts_applied.Add( (Option)opts[a2].Clone() );
                        }
                    }
                }
            }
        }

        // Stats are built from level, stat rows and skin. Hp, stamina and their regen stats are
        // then cached, because ApplyInput and the hit code read them every frame.
        StatStatic.CreateOrUpdateStatSs(s.statSs, this, this, s.l, statRs, s.skins[s.skinIdx]);
        hp             = StatStatic.Get(s.statSs, StatType.Hp);
        hpRegen        = StatStatic.Get(s.statSs, StatType.HpRegen);
        stamina        = StatStatic.Get(s.statSs, StatType.Stamina);
        staminaRegen   = StatStatic.Get(s.statSs, StatType.StaminaRegen);
        massCapa       = s.capacity;
        UpdateCurThingsMass(s.thingSs);

        for(int a=0; a<slots.Count; a++) {
            SlotItem si = slots[a].si;
            if(si!=null) {
                StatStatic.CreateOrUpdateStatSs(si.s.statSs, si, this, si.s.l, si.statRs, si.s.skinS);
            }
        }
        #endregion

        if(pView.isMine) {
            EquipInitSlotItem();
        }
    }

    /// <summary>
    /// Only the owner respawns, and not once the game has finished. It resets physics, state, hp,
    /// stamina and pose at the faction's spawn point, then tells every client to count the pawn as
    /// spawned and show it.
    /// </summary>
    public override void Respawn() {
        if(GameManager.ins.state==GameManager.State.Finish) {
            return;
        }
        if(!pView.isMine) {
            return;
        }

        Transform spawnRoot    = Stage.ins.GetSpawnRoot(faction);

        jumpTime           = Time.time;
        capsuleCol.enabled = true;
        rg.useGravity      = pView.isMine;
        rg.isKinematic     = !pView.isMine;
        state              = State.StandBy;

        // These sentinel values make Rpc_equip's duplicate check fail, so the same item is
        // equipped again after death.
        lastSlotIdx = -99999;
        
        lastSkinNa = string.Empty;

        hp.c      = hp.m;
        stamina.c = stamina.m;

        tr.position = spawnRoot.position;
        tr.rotation = spawnRoot.rotation;

        bodyHuman.tr.position = rg.position;
        bodyHuman.tr.rotation = rg.rotation;

        // Both interpolation endpoints are moved to the spawn point, so remote copies do not slide
        // from the death position.
        latestCorrectPos = rg.position;
        onUpdatePos      = rg.position;

        latestCorrectRot = rg.rotation;
        onUpdateRot      = rg.rotation;

        isLoseControl = false;

        pView.RPC("Rpc_syncHp", PhotonTargets.All, hp.c, hp.m);
        pView.RPC("Rpc_onRespawned", PhotonTargets.All);
        pView.RPC("Rpc_toggle", PhotonTargets.All, true);


        if(isLocal) {
            UiControl.ins.OnAfterCtrlSSetted();
            UiControl.ins.OnLocalCtrlSpawn();

            UiMarkManager.ins.OnLocalCtrlSpawned(fpsCam.cam, 10);
        }
        else {
            ai.OnSpawned();
        }

        Toggle(true);
        EquipInitSlotItem();
    }

    /// <summary>
    /// Shows or hides the pawn. Hiding makes non-owner copies kinematic and stops the AI. Showing
    /// snaps the detached body onto the rigidbody so it does not lerp across the map.
    /// </summary>
    public override void Toggle(bool _isOn) {
        enabled = _isOn;
        bodyHuman.gameObject.SetActive(_isOn);

        if(isLocal) {
            UiControl.ins.Toggle(_isOn);
            UiControl.ins.enabled = _isOn;
            UiControl.ins.isUpdateLocalInput = _isOn;
            
            CamEffect.ins.SetShake(0, 0);
        }

        if(!_isOn) {
            rg.isKinematic = !pView.isMine;

            ai.StopAllCoroutines();
            ai.enabled = false;
        }
        else {
            bodyHuman.tr.position = rg.position;
            bodyHuman.tr.rotation = rg.rotation;
        }

        if(equipedSi){
            equipedSi.StopAllCoroutines();
        }
    }

    /// <summary>
    /// Picks the item to hold at spawn and resets the state of every slotted weapon. The item swap
    /// itself goes through UseSlotItem, with canChangeSI opened first so the swap coroutine runs.
    /// </summary>
    void EquipInitSlotItem() {
        canChangeSI = true;
        btnThings[0] = null;

        SlotItemS siS = null;
        // With stage restrictions, all button assignments are cleared, and the first allowed type
        // in the stage's list order wins. With allowed [Pistol, Knife] and both items owned, the
        // pistol is chosen.
        if(Stage.ins.allowedThingTypes!=null && Stage.ins.allowedThingTypes.Count>0) {
            for(int a=0; a<s.thingSs.Count; a++) {
                s.thingSs[a].btn=-1;
            }

            for(int a=0; a<Stage.ins.allowedThingTypes.Count; a++) {
                SlotItemS find = s.thingSs.Find(x => x.GetThingType()==(Stage.ins.allowedThingTypes[a]));
                if(find!=null) {
                    siS = find;
                    break;
                }
            }
        }
        else {
            // Without restrictions, the item already on button 0 is used. Otherwise the first item
            // with slot below 1000 is used and assigned to button 0.
            siS = s.thingSs.Find(x=>x.btn==0 && x.slot<1000);
            if(siS == null) {
                siS = s.thingSs.Find(x=>x.slot<1000);
                if(siS != null) siS.btn = 0;
            }
        }

        for(int a=0; a<slots.Count; a++) {
            SlotItem si = slots[a].si;

            if(si && si is WeaponHuman) {
                WeaponHuman wpn = (WeaponHuman)si;
                // Consumable weapons keep their ammo state; the others get their ammo reset.
                if(wpn.slotType!=Slot.Type.Consumable) {
                    wpn.InitAmmoS(true);
                }
                wpn.ResetState();
            }
        }
        // A pawn owning nothing it may hold here spawns empty-handed.
        if(siS != null) UseSlotItem(siS);
    }

    public override void SetFaction(Faction _faction) {
        // The rank icon is looked up by s.rank as a list index. Tags on both the pawn and the
        // detached body are set to the faction name, so faction checks by tag work on either
        // hierarchy.
        RankInfo.Info rankInfo = GameInfo.ins.rankInfo.infos[s.rank];
        faction = _faction;
        icon = rankInfo.icon;
        uiMarkCtrl.Init("Lv."+s.l+" "+s.name, icon);
        JMethod.ChangeTagsRecursively(tr, faction.ToString());
        JMethod.ChangeTagsRecursively(body.tr, faction.ToString());
        uiMarkCtrl.SetMark(false);
    }

    public override void OnGameStateChaged(GameManager.State _state) {
        if(pView.isMine && pView.isSceneView) {
            ai.OnGameStateChanged(_state);
        }
    }
    
    /// <summary>
    /// For weapons, selecting the item already on button 0 does nothing. Otherwise the item is
    /// placed in its slot at once, while the visible swap runs only when no other swap is in
    /// progress. Other items are used directly.
    /// </summary>
    public override SlotItem UseSlotItem(SlotItemS _siS) {
        if(_siS.p is WeaponHuman){
            if(btnThings[0]!=null && btnThings[0].s == _siS) {
                return null;
            }

            SlotItem newSlotItem = slots[_siS.slot].SetSlotItemInThisSlot(this, _siS);
            if(canChangeSI) {
                StartCoroutine( IEnum_useSlotItem(_siS) );
            }
            return newSlotItem;
        }
        else {
            return _siS.ins.Use(this, true, null);
        }
    }

    /// <summary>
    /// Online, swapping is locked for 0.8 s of hide animation plus 0.5 s after the equip RPCs, so a
    /// new switch cannot start for 1.3 s. Offline, the swap happens immediately.
    /// </summary>
    IEnumerator IEnum_useSlotItem(SlotItemS _siS) {
        if(PhotonNetwork.inRoom) {
            canChangeSI = false;
            if(isLocal && btnThings[0]!=null && ((WeaponHuman)btnThings[0]).fpsWeapon) {
                ((WeaponHuman)btnThings[0]).fpsAnim.CrossFade("hide", 0.02f);
            }

            yield return new WaitForSeconds(0.8f);
            // Unequip and equip go to all clients in that order, so every copy clears the old item
            // before building the new one.
            pView.RPC("Rpc_unequip", PhotonTargets.All);
            pView.RPC("Rpc_equip", PhotonTargets.All, _siS.path, _siS.slot, _siS.l, _siS.skinS.na, _siS.skinS.gr);
            if(isLocal && btnThings[0]!=null && ((WeaponHuman)btnThings[0]).fpsWeapon) {
                ((WeaponHuman)btnThings[0]).fpsAnim.Play("ready");
            }

            yield return new WaitForSeconds(0.5f);
            canChangeSI = true;
        }
        else {
            Rpc_unequip();
            Rpc_equip(_siS.path, _siS.slot, _siS.l, _siS.skinS.na, _siS.skinS.gr);
        }
    }

    public override SlotItem ToggleBtnSlotItem(int index, bool _isOn, Actor _targetActor=null, int _optIdx=0) {
        // During a sprint, button releases are ignored, so letting go of fire cannot stop or
        // trigger an item while running.
        if(state == Controllable.State.Sprint && !_isOn) {
            return null;
        }

        if(holdingItr != null) {
            if(_isOn) {
                print("힘을 모으고~");
            }
            else {
                print("throw");
                // While holding an interactable, the button throws it instead of using an item:
                // about 1000 along the camera's forward plus 50 up.
                ThrowHoldingItr(control.curCam.camTr.forward*1000 + Vector3.up*50);
            }
            return null;
        }
        else {
            // An empty hand has nothing to use.
            return btnThings[index] ? btnThings[index].Use(this, _isOn, _targetActor, _optIdx) : null;
        }
    }

    public override void DumpSiS(SlotItemS _siS) {
        base.DumpSiS(_siS);
        print(_siS.path);
        // Only the master client may make scene objects, so it makes the dumped thing.
        pView.RPC("Rpc_instantiateDumped", PhotonNetwork.masterClient, _siS.path, tr.position + tr.rotation*(new Vector3(0,1, 1.5f)));
    }

    [PunRPC] void Rpc_instantiateDumped(string _path, Vector3 _pos) {
        PhotonNetwork.InstantiateSceneObject(_path, _pos, Quaternion.identity, 0, null);
    }

    /// <summary>
    /// Dead is final here: later calls are ignored until Respawn or Rpc_toggle(false) writes state
    /// directly. Any deferred sprint wait is cancelled first.
    /// </summary>
    public override void SetState(Controllable.State _state) {
        if(state==State.Dead) {
            return;
        }
        if(co_setStateAfterReload != null) {
            StopCoroutine(co_setStateAfterReload);
        }


        switch(_state) {
            // Returning to Idle undoes whatever the previous state set up, so the inner switch is
            // on the state being left.
            case State.Idle: {
                if(isLocal) {
                    CamEffect.ins.SetFov(35, 3);
                    UiControl.ins.Toggle(true);
                }

                switch(state) {
                    case Controllable.State.Swim: {
                        pView.RPC("Rpc_syncType", PhotonTargets.All, GetAnimTypeByEquip(), true);
                        rg.useGravity = true;
                        rg.drag       = 0;
                        aSource.clip  = null;
                        aSource.Stop();
                        break;
                    }

                    case Controllable.State.KnockBack: {
                        pView.RPC("Rpc_syncType", PhotonTargets.All, GetAnimTypeByEquip(), true);
                        break;
                    }

                    case Controllable.State.Crouch: {
                        isOnCrouch = false;
                        pView.RPC("Rpc_syncType", PhotonTargets.All, GetAnimTypeByEquip(), true);
                        break;
                    }

                    case Controllable.State.Aim: {
                        isOnAim    = false;
                        

                        // Leaving Aim while crouched goes back to Crouch instead, with crouch
                        // speed. The early return keeps state at Crouch rather than Idle.
                        if(isOnCrouch) {
                            state           = State.Crouch;
                            animMoveSpeed   = 1;
                            moveSpeedFactor = 0.7f;
                            return;
                        }
                        else if(isLocal && control.isOnSprint) {
                            // state is set to Idle before the nested call, so the Sprint branch
                            // runs from Idle and stores Sprint. The return keeps the outer call
                            // from overwriting that with Idle.
                            state = State.Idle;
                            SetState(State.Sprint);
                            return;
                        }
                        break;
                    }

                    case Controllable.State.Reload: {
                        if(isLocal && control.isOnSprint) {
                            state = State.Idle;
                            SetState(State.Sprint);
                            return;
                        }
                        break;
                    }

                    default: {
                        isOnAim    = false;
                        isOnCrouch = false;

                        pView.RPC("Rpc_syncType", PhotonTargets.All, GetAnimTypeByEquip(), false);
                        break;
                    }
                }
                animMoveSpeed   = 1;
                moveSpeedFactor = 1;

                // Restores the capsule size used outside crouch and swim, after Crouch (0.6, 0.3)
                // or Swim (1, 0.3) changed it.
                JMethod.SetSize(capsuleCol, 1.8f, 0.4f);
                break;
            }

            case Controllable.State.KnockBack: {
                isOnAim    = false;
                isOnCrouch = false;

                animMoveSpeed   = 1;
                moveSpeedFactor = 1;

                pView.RPC("Rpc_syncType", PhotonTargets.All, 100, false);
                break;
            }

            case Controllable.State.Aim: {
                isOnAim = true;

                // Aiming slows animation less when crouched (0.9 against 0.5), while ground speed
                // is halved either way.
                if(isOnCrouch) {
                    animMoveSpeed = 0.9f;
                }
                else {
                    animMoveSpeed = 0.5f;
                }
                moveSpeedFactor = 0.5f;

                // Leaving a sprint must replace the sprint animation type with the item's type.
                // From other states the type is left alone.
                if(state==State.Sprint) {
                    pView.RPC("Rpc_syncType", PhotonTargets.All, GetAnimTypeByEquip(), false);
                }
                break;
            }

            case Controllable.State.Reload: {
                if(isLocal) {
                    CamEffect.ins.SetFov(35, 3);
                    UiControl.ins.Toggle(true);
                }

                if(isOnCrouch) {
                    animMoveSpeed = 0.9f;
                }
                else {
                    animMoveSpeed = 0.5f;
                }
                moveSpeedFactor = 0.8f;

                if(state==State.Sprint) {
                    pView.RPC("Rpc_syncType", PhotonTargets.All, GetAnimTypeByEquip(), false);
                }
                break;
            }

            case Controllable.State.Sprint: {
                // Starting a sprint cancels item use. If a reload is running, the sprint is
                // deferred until the reload ends and the current state is kept.
                WeaponHuman wpn = (WeaponHuman)btnThings[0];
                if(wpn) {
                    wpn.CancleUse();
                    if(wpn.isOnReload) {
                        co_setStateAfterReload = StartCoroutine( IEnum_setStateAfterReload(wpn, State.Sprint));
                        return;
                    }
                }

                isOnAim    = false;
                isOnCrouch = false;

                animMoveSpeed   = 1;
                moveSpeedFactor = 1.5f;

                // 10 is the sprint animation type, which UpdateSpine answers with a 0.3 layer 1
                // factor. The wider fov also raises lookSpeedFactor.
                pView.RPC("Rpc_syncType", PhotonTargets.All, 10, false);

                if(isLocal) {
                    CamEffect.ins.SetFov(55, 3.5f);
                }
                break;
            }

            case Controllable.State.Crouch: {
                isOnCrouch = true;

                animMoveSpeed   = 1;
                moveSpeedFactor = 0.7f;

                JMethod.SetSize(capsuleCol, 0.6f, 0.3f);

                pView.RPC("Rpc_syncType", PhotonTargets.All, 13, false);
                break;
            }

            case Controllable.State.Swim: {
                // The local swimmer's buttons hide while its input keeps running.
                if(isLocal) {
                    UiControl.ins.Toggle(false);
                    UiControl.ins.enabled = true;
                    UiControl.ins.isUpdateLocalInput = true;
                }

                // A weapon switch or a hit cut short here gives back what it held.
                this.StopAllCoroutines();
                canChangeSI   = true;
                isLoseControl = false;

                animMoveSpeed    = 1;
                lastVelYOnAir    = 0;

                rg.drag          = 5;
                rg.useGravity    = false;

                JMethod.SetSize(capsuleCol, 1, 0.3f);

                // A pawn entering water with no hp floats lifeless, with type 100 and a fall
                // animation, instead of swimming.
                if(hp.c<=0) {
                    pView.RPC("Rpc_syncType", PhotonTargets.All, 100, false);
                    pView.RPC("Rpc_animCrossFade", PhotonTargets.All, "fallBack2", 0.1f, 0);
                }
                else {
                    pView.RPC("Rpc_syncType", PhotonTargets.All, 15, true);
                }
                break;
            }
        }

        state = _state;
    }

    /// <summary>
    /// Polls once per frame until the weapon's reload flag clears, then applies the deferred state.
    /// </summary>
    IEnumerator IEnum_setStateAfterReload(WeaponHuman _weapon, State _state) {
        while(_weapon.isOnReload) {
            yield return null;
        }
        SetState(_state);
        co_setStateAfterReload = null;
    }

    /// <summary>
    /// Maps the held item to an animation type: 0 for an empty hand, fist or hand; 1 for melee,
    /// knife and thrown items; 2 for everything else.
    /// </summary>
    int GetAnimTypeByEquip() {
        int type = 0;
        if(btnThings[0]) {
            switch(btnThings[0].type) {
                case Thing.Type.FpsFist:
                case Thing.Type.Hand:
                type = 0;
                break;

                case Thing.Type.Grenade:
                case Thing.Type.Melee:
                case Thing.Type.Knife:
                case Thing.Type.FpsMelee:
                case Thing.Type.FpsKnife:
                case Thing.Type.FpsThrow:
                type = 1;
                break;

                default:
                type = 2;
                break;
            }
        }
        return type;
    }

    void LateUpdate() {
        // Logs an error whenever hp is at or below zero while the state is anything other than
        // Dead.
        if(hp.c<=0 && state!=State.Dead){Debug.LogError("?");}
    }

    void Update(){
        // The owner keeps the body detached and smoothly following the rigidbody only while it is
        // visible or local. Otherwise it parents the body at zero offset and skips the smoothing.
        if(pView.isMine) {
            switch(state) {
                default: {
                    if(visivilityChecker.isVisible || isLocal) {
                        if(bodyHuman.tr.parent==tr) {
                            bodyHuman.tr.SetParent(null);
                        }
                        bodyHuman.tr.rotation = tr.rotation;

                        bodyHuman.tr.position = Vector3.SmoothDamp(bodyHuman.tr.position, rg.position, ref posSmoothDamp, Time.fixedDeltaTime);
                    }
                    else {
                        if(bodyHuman.tr.parent!=tr) {
                            bodyHuman.tr.SetParent(tr);
                            bodyHuman.tr.localPosition = Vector3.zero;
                            bodyHuman.tr.localRotation = Quaternion.identity;
                        }
                    }
                    break;
                }

                // While swimming, ApplyInput places the body itself, so nothing is done here.
                case Controllable.State.Swim: {
                    break;
                }
            }
        }
        else {
            // fraction grows per frame, not per second, so how long the blend takes depends on
            // frame rate.
            fraction = fraction + 0.15f;
            tr.position = Vector3.Lerp(onUpdatePos,    latestCorrectPos, fraction);
            tr.rotation = Quaternion.Lerp(onUpdateRot, latestCorrectRot, fraction);

            t_animUpdate += Time.deltaTime;
            // The remote animator is stepped by 0.09 s about every 0.07 s, together with a spine
            // update that uses the streamed pitch and no look input.
            if(t_animUpdate < 0.07f) {
                return;
            }

            t_animUpdate = 0;
            if(visivilityChecker.isVisible) {
                movedByRMotion = anim.GetBool(AnimParam.movedByRMotion);

                layer1WeightL = Mathf.Lerp(layer1WeightL, layer1Weight, 0.8f);
                anim.SetLayerWeight(1, layer1WeightL * layer1WeightFactor);

                anim.Update(0.09f);

                UpdateSpine(0.07f, Vector2.zero);
            }
        }
    }

    /// <summary>
    /// Owner only, each physics step: measures height above ground, switches swim on or off,
    /// detects landing and fall damage, and picks up moving platforms.
    /// </summary>
    void FixedUpdate() {
        if(!pView.isMine) {
            return;
        }

        if(state == State.Swim) {
            // Both casts start 1 m above the feet and reach 3 m, so posY lies between -1 and 2 on
            // a hit, and 100 means nothing below. Swimming uses a thin ray, and the other states
            // use a 0.2 radius sphere.
            if(Physics.Raycast(tr.position + Vector3.up, Vector3.down, out hit, 3, 1<<20 | 1)) { //# 20 platform
                posY = tr.position.y - hit.point.y;
                platformTr = hit.transform;
            }
            else {
                posY = 100;
            }
        }
        else if(Physics.SphereCast(tr.position + Vector3.up, 0.2f, Vector3.down, out hit, 3, 1<<20 | 1)) { //#20 : platform
            posY = tr.position.y - hit.point.y;
            platformTr = hit.transform;
        }
        else {
            posY = 100;
        }
        anim.SetFloat(AnimParam.posY, posY);

        float depth = 0;
        t_swimSwitch += Time.fixedDeltaTime;
        if(water) {
            // depth is head height (y+1.6) minus the surface height. With the surface at 5 and the
            // pawn at 3, depth is -0.4, below 0.5, so an ungrounded pawn starts swimming. It stops
            // only with the feet near ground and the head more than 0.2 above water, and each
            // switch waits at least 0.5 s since the last one.
            depth = (tr.position.y+1.6f) - water.surfacePosY;
            if(isOnSwim && posY<0.1f && depth>0.2f && t_swimSwitch>0.5f){
                isOnSwim = false;
                SetState(Controllable.State.Idle);
                t_swimSwitch = 0;
            }
            else if(!isOnSwim && posY>0 && depth<0.5f && t_swimSwitch>0.5f){
                isOnSwim = true;
                SetState(Controllable.State.Swim);
                t_swimSwitch = 0;
            }
        }
        else if(isOnSwim){
            isOnSwim = false;
            SetState(Controllable.State.Idle);
        }

        if(state==State.Swim){
            return;
        }
        else if(posY<0.2f) {
            // Landing counts only 0.5 s after a jump, so the jump's own start is not taken as a
            // landing.
            if(isOnAir && Time.time - jumpTime > 0.5f) {
                isOnAir = false;
                pView.RPC("Rpc_animCrossFade", PhotonTargets.All, "JumpIdleLand", 0.01f, 0);
                if(isLocal && control.isOnSprint) {
                    state = State.Idle;
                    SetState(State.Sprint);
                }

                // Fall damage is twice the landing speed: -20 gives 40 damage before OnHit's
                // random ±10%.
                if(lastVelYOnAir < -15) {
                    OnHit(new DmgInfo{dmg = lastVelYOnAir * -2});
                }
            }
            else if(hit.transform != lastPlatformTr) {
                platformTr = hit.transform;

                movingPlatform = platformTr.GetComponent<PlatformMoving>();
                if(movingPlatform!=null) {
                    startRot = movingPlatform.angY;
                    rg.velocity = Vector3.zero;
                }
                lastPlatformTr = platformTr;
            }
        }
        else{
            // isOnAir turns on only once t_afterOnAir, which grows only while off the ground,
            // passes 1.5 s. Short drops neither land nor stop stamina regen.
            t_afterOnAir += Time.fixedDeltaTime;
            if(!isOnAir && t_afterOnAir > 1.5f) {
                isOnAir = true;
                t_afterOnAir = 0;
            }
            lastVelYOnAir = rg.velocity.y;
        }
    }

    /// <summary>
    /// Runs per input tick. It records the smoothed body pose for streaming, feeds the animator,
    /// then moves and turns by state, regenerates hp, and on the local client updates the spine and
    /// first-person rig.
    /// </summary>
    public override void ApplyInput(Vector2 _move, Vector2 _look, float _delT) {
        pos    = bodyHuman.tr.position;
        rot    = bodyHuman.tr.rotation;
        moveX  = _move.x;
        moveY  = _move.y;
        velY   = rg.velocity.y;

        movedByRMotion = anim.GetBool(AnimParam.movedByRMotion);

        layer1WeightL = Mathf.Lerp(layer1WeightL, layer1Weight, _delT*20);
        if(visivilityChecker.isVisible || isLocal) {
            anim.SetFloat(AnimParam.moveX, moveX * animMoveSpeed);
            anim.SetFloat(AnimParam.moveY, moveY * animMoveSpeed);
            anim.SetFloat(AnimParam.velY,  velY);
            anim.SetLayerWeight(1, layer1WeightL * layer1WeightFactor);

            // The local animator is stepped by the input delta. Other pawns that run this method
            // step theirs 1.5 times faster.
            if(isLocal) {
                anim.Update(_delT);
                lookSpeedFactor = Mathf.Lerp(0.12f, 1, control.curCam.cam.fieldOfView*0.017f);
            }else {
                anim.Update(_delT * 1.5f);
            }
        }

        switch(state){
            case State.Swim:{
                if(!water) break; // out of the water: the swim ends at the next FixedUpdate
                // Swimming turns at 250 degrees per second per unit of look. Pitch is not clamped
                // here, and the body hangs 1 m below a point 1 m above the pawn, rotated by that
                // pitch.
                rg.rotation *= Quaternion.Euler(new Vector3(0, _look.x*_delT * 250, 0));
                lookAngX    -= _look.y * _delT * 250;

                bodyHuman.tr.position = Vector3.SmoothDamp(bodyHuman.tr.position, tr.position + Vector3.up + tr.rotation*Quaternion.Euler(lookAngX, 0,0)*(new Vector3(0,-1,0)), ref posSmoothDamp, Time.fixedDeltaTime);
                bodyHuman.tr.rotation = Quaternion.Lerp(bodyHuman.tr.rotation, tr.rotation*Quaternion.Euler(lookAngX,0,0), _delT*5);

                Vector3 move        = bodyHuman.tr.rotation*new Vector3(_move.x, 0, _move.y);
                // h is how far the pawn is below a level 1.4 m under the surface. With the surface
                // at 5, a pawn at 4 has h = -0.4 and is pushed down by -2.8*delT*70, with all
                // movement forced downward. A pawn at 3 has h = 0.6, gets 0.6*delT*100 of lift,
                // and can rise at only 0.6 of the upward input.
                float h = (water.surfacePosY - tr.position.y) - 1.4f;
                if(h<0){
                    rg.AddForce(Vector3.up * Mathf.Max(h*7, -7) * _delT*70);
                    rg.AddForce(new Vector3(move.x, -Mathf.Abs(move.y), move.z) * _delT*200);
                }
                else{
                    rg.AddForce(Vector3.up * Mathf.Min(     h, 1) * _delT *100);
                    if(move.y>0){
                        rg.AddForce(new Vector3(move.x, move.y * Mathf.Clamp01(h), move.z)* _delT*200);
                    }
                    else{
                        rg.AddForce(new Vector3(move.x, move.y, move.z)* _delT*200);
                    }
                }
                break;
            }

            case State.KnockBack:{
                //do nothing
                break;
            }

            case State.Dead: {
                if(posY<0.2f){
                    rg.velocity = new Vector3(0, rg.velocity.y, 0);
                }
                break;
            }

            default: {
                // This return leaves ApplyInput entirely, not just the switch.
                if(isLoseControl) {
                    return;
                }

                //when on the platform
                if(platformTr!=null) {
                    // On a moving platform, yaw is rebuilt each tick from tempRot plus the
                    // platform's turn since landing plus accumulated look, so the pawn turns with
                    // the platform. On a static surface, look rotates directly and the base is
                    // refreshed.
                    if(movingPlatform != null){
                        lookX += _look.x*_delT*300 * lookSpeedFactor;
                        tr.rotation = tempRot*Quaternion.Euler(0, movingPlatform.angY-startRot + lookX, 0);
                    }
                    else {
                        tr.rotation *= Quaternion.Euler(new Vector3(0, _look.x*_delT*150 * lookSpeedFactor, 0));
                        lookX        = 0;
                        tempRot      = tr.rotation;
                    }
                }
                else {
                    tempRot=tr.rotation;
                }

                if(movingPlatform) {
                    rg.useGravity = true;
                    // On moving platforms the pawn is shifted by position, 4 units per second
                    // times the speed factors. A step is skipped if a 0.3 m ray at knee height in
                    // the move direction hits layer mask 1, and sprint moves straight forward.
                    float spdFactorL = 4 * moveSpeedFactor * moveSpeedFactor_byEquiped * _delT;
                    Vector3 move = rg.rotation*new Vector3(moveX * spdFactorL, 0, moveY * spdFactorL);
                    if(!Physics.Raycast(rg.position+Vector3.up*0.3f, move, 0.3f, 1)) {
                        if(state==State.Sprint) {
                            rg.position += rg.rotation*new Vector3(0, 0, 1*spdFactorL);
                        }
                        else {
                            rg.position += move;
                        }
                    }
                }
                else if(movedByRMotion) {
                    // Root motion drives velocity from the animation's position change times 50.
                    rg.velocity = anim.deltaPosition*50;
                }
                else if(posY<0.2f && Time.time - jumpTime > 0.2f) {
                    float spdFactorL = 4 * moveSpeedFactor*moveSpeedFactor_byEquiped;

                    rg.useGravity = false;
                    if(state==State.Sprint) {
                        Quaternion qForward  = Quaternion.FromToRotation(tr.up, hit.normal);
                        rg.velocity = qForward*(tr.forward) * spdFactorL;
                    }
                    else {
                        Quaternion qForward = Quaternion.FromToRotation(tr.up, hit.normal);
                        rg.velocity = qForward*(tr.forward*moveY + tr.right*moveX)*spdFactorL;
                    }
                }
                else {
                    rg.useGravity = true;
                }


                if(state==State.Sprint) {
                    // Sprint drains 15 stamina per second using Time.deltaTime. At zero it forces
                    // Idle and blocks regen and sprint for 5 s. Otherwise stamina regenerates only
                    // while not airborne.
                    stamina.c -= Time.deltaTime * 15;
                    if(stamina.c<=0) {
                        t_exhausted = 5;
                        SetState(State.Idle);
                    }
                }
                else if(t_exhausted>0) {
                    t_exhausted -= _delT;
                }
                else if(!isOnAir) {
                    stamina.c += _delT * staminaRegen.c;
                }

                stamina.c = Mathf.Clamp(stamina.c, 0, stamina.m);

                // Pitch turns at 120 degrees per second scaled by lookSpeedFactor and is clamped
                // to ±70.
                lookAngX -= _look.y*_delT*120 * lookSpeedFactor;
                lookAngX = Mathf.Clamp(lookAngX, -70, 70);

                break;
            }
        }

        // Hp regenerates only while alive and below max.
        if(hp.c>0 && hp.c<hp.m) {
            hp.c += hpRegen.c * _delT;
        }
        if(isLocal) {
            UpdateSpine(_delT, _look);
            UpdateFpsBody(_delT, _look);
        }
    }

    void UpdateSpine(float _delT, Vector2 _look) {
        // Sprint (type 10) keeps layer 1 at 0.3. Swim and dead types (15, 100) switch it off and
        // leave the spine to the animation.
        if(type==10) {
            layer1WeightFactor  = 0.3f;
        }
        else if(type==15 || type==100) {
            layer1WeightFactor = 0;
        }
        else {
            if(movedByRMotion) {
                rg.useGravity       = false;
                layer1WeightFactor   = Mathf.Lerp(layer1WeightFactor,   0, _delT*20);
                spineWeightFactor    = Mathf.Lerp(spineWeightFactor,    0, _delT*20);
            }
            else {
                layer1WeightFactor  = Mathf.Lerp(layer1WeightFactor,  1, _delT*20);
                spineWeightFactor   = Mathf.Lerp(spineWeightFactor,   1, _delT*20);
            }

            // The spine is first pointed along the pawn's left side plus the item's offset, then
            // bent by pitch around the pawn's right axis taken in spine space. Both steps are
            // scaled by spineWeightFactor, which root motion fades to 0.
            spine.rotation       = Quaternion.Lerp(spine.rotation, Quaternion.LookRotation(-tr.right) * Quaternion.Euler(spineOffset), spineWeightFactor);
            
            Vector3 spineRight  = spine.InverseTransformDirection(tr.right);
            spine.rotation          *= Quaternion.AngleAxis(lookAngX*spineWeightFactor, spineRight);
        }
    }

    void UpdateFpsBody(float _delT, Vector2 _look) {
        switch(state){
            // Swimming, knockback and death glue the camera to the head and push the mesh target
            // to 70, which hides the first-person mesh.
            case State.Swim: {
                fpsMeshRootAngXTarget = 70;
                fpsCamRoot.position = fpsCamRoot_head.position;
                fpsCamRoot.rotation = fpsCamRoot_head.rotation;
                if(!water) break; // out of the water, the swim ends at the next FixedUpdate

                Vector3 camPos = control.curCam.camTr.position;
                // Crossing the surface with the camera swaps the water effect and loop sound, and
                // pauses or resumes scene audio source 1. The flag makes each swap happen once per
                // crossing.
                if(camPos.y >= water.surfacePosY) {
                    if(isCamUnderWater){
                        isCamUnderWater = false;
                        water.ToggleUnderwater(false);
                        aSource.clip = bodyHuman.sound.swim;
                        aSource.Play();

                        SceneControl.ins.aSources[1].Play();
                    }
                }
                else {
                    if(!isCamUnderWater){
                        isCamUnderWater = true;
                        water.ToggleUnderwater(true);
                        aSource.clip = bodyHuman.sound.underWater;
                        aSource.Play();

                        SceneControl.ins.aSources[1].Pause();
                    }
                }
                break;
            }

            case State.KnockBack:
            case State.Dead: {
                fpsMeshRootAngXTarget = 70;
                fpsCamRoot.position = fpsCamRoot_head.position;
                fpsCamRoot.rotation = fpsCamRoot_head.rotation;
                break;
            }

            default: {
                // t is the animated head bob scaled by look speed. It drives camera tilt, offsets
                // and crosshair spread in every branch below.
                float t = anim.GetFloat(AnimParam.headPosY) * lookSpeedFactor;
                // Items without a first-person mesh aim the first-person body at a point 100 m
                // ahead along the pitch, from eye offsets of 0.2 crouched or 0.6 standing. The
                // camera moves to the head over 0.2 s.
                if(!isEquipHasFpsMesh) {
                    t_forMelee      += _delT*5;
                    t_forGun         = 0;
                    if(isOnCrouch) {
                        lookTargetPosOffsetY = Mathf.Lerp(lookTargetPosOffsetY, 0.2f, _delT*3);
                    }
                    else {
                        lookTargetPosOffsetY = Mathf.Lerp(lookTargetPosOffsetY, 0.6f, _delT*3);
                    }

                    if(state==State.Sprint) {
                        fpsCamRoot.localRotation = Quaternion.Lerp(fpsCamRoot.localRotation, Quaternion.identity * Quaternion.Euler(t*-9, 0, anim.GetFloat(AnimParam.angY)*-1.8f), t_forMelee);
                    }
                    else {
                        fpsCamRoot.localRotation = Quaternion.Lerp(fpsCamRoot.localRotation, Quaternion.identity * Quaternion.Euler(t*-10, 0,0), t_forMelee);
                    }

                    Vector3 target = tr.position + Vector3.up*lookTargetPosOffsetY + tr.rotation*Quaternion.Euler(lookAngX, 0,0)*(new Vector3(0,0.7f,100));
                    fpsBody.rotation    = Quaternion.LookRotation((target - fpsBody.position), Vector3.up);
                    
                    fpsCamRoot.position = Vector3.Lerp(fpsCamRoot.position, fpsCamRoot_head.position, t_forMelee);
                }
                else {
                    t_forMelee = 0;
                    if(canChangeSI) {
                        // Within 1.7 m of geometry on layer mask 1 the arms are lowered toward 70,
                        // which hides them when close. This check runs only when no item swap is
                        // in progress.
                        if(Physics.Raycast(fpsCamRoot.position, fpsCamRoot.forward, 1.7f, 1)) {
                            fpsMeshRootAngXTarget = Mathf.Lerp(fpsMeshRootAngXTarget, 70, _delT*4);
                        }
                        else {
                            fpsMeshRootAngXTarget = Mathf.Lerp(fpsMeshRootAngXTarget, 0, _delT*4);
                        }
                    }
                    fpsBody.localRotation = Quaternion.Euler(lookAngX, 0,0);
                    lerpedLook = Vector2.Lerp(lerpedLook, _look, _delT*10);
                    // Sprint on the ground blends camera and arms to a running pose by angY over
                    // t_forSprint. Crosshair spread is 20 + 25t, against 10t when aiming and 10 +
                    // 15t otherwise.
                    if(state==State.Sprint && !isOnAir) {
                        t_forGun = 0;
                        t_forSprint += _delT;

                        float angY = anim.GetFloat(AnimParam.angY);

                        fpsCamRoot.localPosition = Vector3.Lerp(fpsCamRoot.localPosition, new Vector3(-0.02f + angY*-0.03f, 0.4f + t*0.03f, angY*0.02f), t_forSprint);
                        fpsCamRoot.localRotation = Quaternion.Lerp(fpsCamRoot.localRotation, Quaternion.Euler(_look.y*-2 + t*5, lerpedLook.x*10, angY*1.5f), t_forSprint);
                        
                        fpsBody.localPosition       = Vector3.Lerp(fpsBody.localPosition, new Vector3(0, 1, 0), _delT*5);
                        fpsMeshRoot.localPosition   = Vector3.Lerp(fpsMeshRoot.localPosition, new Vector3(0.05f, 0.38f, 0), t_forSprint);
                        fpsMeshRoot.localRotation   = Quaternion.Lerp(fpsMeshRoot.localRotation, Quaternion.Euler(fpsMeshRootAngXTarget + angY*8, angY*8, angY*8), t_forSprint);
                        CrossHair.ins.SetGapFactor1(20 + t*25);
                    }
                    else {
                        t_forGun += _delT;
                        t_forSprint = 0;
                        if(isOnCrouch) {
                            // Crouching keeps the first-person body above the third-person body at
                            // spine height instead of the fixed standing offset.
                            fpsBody.position = Vector3.Lerp(fpsBody.position, new Vector3(bodyHuman.tr.position.x, spine.position.y, bodyHuman.tr.position.z),  _delT*5);
                        }
                        else {
                            fpsBody.localPosition = Vector3.Lerp(fpsBody.localPosition, new Vector3(0, 1, 0),  _delT*5);
                        }

                        lerpedHeadPosY = Mathf.Lerp(lerpedHeadPosY, t, _delT*7);
                        if(isOnAim) {
                            fpsCamRoot.localPosition = Vector3.Lerp(fpsCamRoot.localPosition, new Vector3(0, 0.4f + t*-0.005f, 0), t_forGun);
                            fpsCamRoot.localRotation = Quaternion.Lerp(fpsCamRoot.localRotation, Quaternion.Euler(_look.y*-0.5f + lerpedHeadPosY*-0.5f, _look.x*0.5f ,lerpedHeadPosY*-2), t_forGun);
                            
                            fpsMeshRoot.localPosition = Vector3.Lerp(fpsMeshRoot.localPosition, new Vector3(0, 0.42f, 0), t_forGun);
                            fpsMeshRoot.localRotation = Quaternion.Lerp(fpsMeshRoot.localRotation, Quaternion.Euler(fpsMeshRootAngXTarget + lerpedLook.y*0.7f, 0, lerpedLook.x*-0.7f), t_forGun);

                            CrossHair.ins.SetGapFactor1(t*10);
                        }
                        else {
                            lerpedMoveX = Mathf.Lerp(lerpedMoveX, moveX, _delT*5);
                            fpsCamRoot.localPosition = Vector3.Lerp(fpsCamRoot.localPosition, new Vector3(0, 0.4f + t*-0.025f, 0), t_forGun);
                            fpsCamRoot.localRotation = Quaternion.Lerp(fpsCamRoot.localRotation, Quaternion.Euler(_look.y*-2.5f + lerpedHeadPosY*-2.5f, _look.x*1.5f , lerpedHeadPosY*-2+0.5f + lerpedMoveX*2), t_forGun);
                            
                            fpsMeshRoot.localPosition = Vector3.Lerp(fpsMeshRoot.localPosition, new Vector3(lerpedMoveX*-0.03f, 0.42f, 0), t_forGun);
                            fpsMeshRoot.localRotation = Quaternion.Lerp(fpsMeshRoot.localRotation, Quaternion.Euler(fpsMeshRootAngXTarget + lerpedHeadPosY*-10 + 2 + lerpedLook.y*3.5f, 0, (lerpedLook.x+lerpedMoveX)*-4.5f), t_forGun);

                            CrossHair.ins.SetGapFactor1(10 + t*15);
                        }
                    }
                }
                break;
            }
        }

        // The head screen follows the head transform every frame, whatever the state.
        headScreen.position = fpsCamRoot_head.position;

        if(fpsMeshRootAngXTarget>=60) {
            fpsMeshRoot.gameObject.SetActive(false);
        }
        else {
            fpsMeshRoot.gameObject.SetActive(true);
        }
    }

    
    #region for input events
    /// <summary>
    /// Refused when dead, when starting more than 0.3 above ground, and while exhausted. A release
    /// ends only an actual sprint.
    /// </summary>
    public override void ToggleSprint(bool _isOn) {
        if(hp.c<=0) {
            return;
        }

        if(_isOn && posY > 0.3f) {
            return;
        }

        if(t_exhausted>0) {
            return;
        }

        if(_isOn== true) {
            SetState(Controllable.State.Sprint);
        }
        else if(state == Controllable.State.Sprint){
            SetState(Controllable.State.Idle);
        }
    }

    /// <summary>
    /// Toggles crouch on each call whatever _isOn holds, so the input is expected to call it once
    /// per press.
    /// </summary>
    public override void ToggleCrouch(bool _isOn) {
        if(hp.c<=0) {
            return;
        }

        if(state==Controllable.State.Crouch) {
            SetState(Controllable.State.Idle);
        }
        else {
            SetState(Controllable.State.Crouch);
        }
    }

    public override void Jump(){
        if(hp.c<=0) {
            return;
        }

        // A jump needs ground within 0.3 and at least 0.5 s since the last jump. It first forces
        // Idle, which ends sprint, crouch and aim.
        if(posY > 0.3f) {
            return;
        }
        if(Time.time-jumpTime < 0.5f) {
            return;
        }

        isOnAir = true;
        SetState(Controllable.State.Idle);
        pView.RPC("Rpc_animCrossFade", PhotonTargets.All, "Jump", 0.02f, 0);
        
        
        bodyHuman.Shout(0.75f);

        if(movingPlatform) {
            // On moving platforms the jump carries the animation's motion times 80 plus 10 up,
            // replacing velocity instead of adding to it.
            rg.velocity = anim.deltaPosition*80 + Vector3.up*10;
        }
        else {
            const float jumpPower=10;
            // Jump height ignores sprint speed but not load: a sprinting pawn (1.5) uses 1, and an
            // equip factor of 0.5 halves the 10 upward.
            float jumpFactor = Mathf.Min(1, moveSpeedFactor) * moveSpeedFactor_byEquiped;
            rg.velocity += Vector3.up*jumpPower * jumpFactor;
        }
        jumpTime = Time.time;
    }

    public override void Dash(){
        pView.RPC("Rpc_animCrossFade", PhotonTargets.All, "Dash", 0.15f, 0);
        bodyHuman.Shout(0.75f);
    }

    // R and the reload button press and let go the gun's reload (button 0, option 1).
    public override void Reload(){
        // Only a WeaponBase on button 0 whose ammo check passes gets the press and release of
        // option 1.
        if(btnThings[0] is WeaponBase w && w.ammo) {
            ToggleBtnSlotItem(0, true, null, 1);
            ToggleBtnSlotItem(0, false, null, 1);
        }
    }

    public override void Hold(Interactable _itr, Interaction.Hold _holdItr){
        base.Hold(_itr, _holdItr);
        // Grabbing an interactable clears the item from button 0 and sets the empty-hand animation
        // type on all clients.
        if(btnThings[0]!=null) {
            btnThings[0].OnClearedFromBtn(this);
            pView.RPC("Rpc_syncType", PhotonTargets.All, 0, true);
        }
    }

    public override void OnHit(DmgInfo _d){
        if(hp.c <= 0) {
            return;
        }
        // Damage varies ±10%. A critical rate above 1 multiplies it, except for headshots: 50
        // rolled at 1.0 with rate 1.5 becomes 75 Critical.
        _d.dmg *= UnityEngine.Random.Range(0.9f, 1.1f);

        if(_d.dmgType!=DmgType.HeadShot && _d.crtRate>1) {
            _d.dmg *= _d.crtRate;
            _d.dmgType = DmgType.Critical;
        }

        // Damage with no source is applied by the owner alone, with -100 as the attacker id.
        if(_d.from==null) { //by nature
            if(pView.isMine) {
                Rpc_onHit(-100, _d.dmg, _d.force, _d.offensePoint, (int)_d.dmgType);
            }
        }
        else {
            // Only the attacker's client sends the hit, so one hit arrives once. It goes to the
            // master client for scene-owned pawns and to the pawn's owner otherwise.
            if(_d.from.pView.isMine){
                if(pView.isSceneView) {
                    pView.RPC("Rpc_onHit", PhotonNetwork.masterClient, _d.from.pView.viewID, _d.dmg, _d.force, _d.offensePoint, (int)_d.dmgType);
                }
                else {
                    pView.RPC("Rpc_onHit", pView.owner, _d.from.pView.viewID, _d.dmg, _d.force, _d.offensePoint, (int)_d.dmgType);
                }
            }
        }
    }

    public override void OnBlocked(DmgInfo _d){
        pView.RPC("Rpc_animCrossFade", PhotonTargets.All, "melee001_blocked", 0.1f, 1);
    }
    
    /// <summary>
    /// Entering water turns local input back on for a living pawn and resets pitch. The swim state
    /// itself starts in FixedUpdate.
    /// </summary>
    protected override void EnterToWater(Water _water){
        if(hp.c > 0) {
            if(isLocal) {
                UiControl.ins.isUpdateLocalInput = true;
            }
        }
        water            = _water;
        lookAngX         = 0;
        water.MakeSplash(tr.position,0);
    }


    protected override void ExitFromWater(Water _water){
        // Clearing water makes FixedUpdate end any swim on its next step.
        water            = null;
    }
    #endregion

    #region for network events
    //for respawn
    public void SetupRagdoll(){
        // Matching child rigidbodies are moved to layer 9, made kinematic triggers, and given an
        // ActorHitBox when they lack one, so body parts detect hits without being simulated.
        rg          = GetComponent<Rigidbody>();
        anim        = GetComponentInChildren<Animator>();
        var rList   = GetComponentsInChildren<Rigidbody>();

        for(int a=0; a<rList.Length; a++){
            if(rList[a]!=rg && rList[a].gameObject.layer==8 || rList[a].gameObject.layer==9){
                rList[a].gameObject.layer = 9;

                rList[a].isKinematic      = true;
                rList[a].GetComponent<Collider>().isTrigger = true;

                if(rList[a].GetComponent<ActorHitBox>()==null) {
                    rList[a].gameObject.AddComponent<ActorHitBox>();
                }
            }
        }
    }

    /// <summary>
    /// Writer and reader must serialize the same fields in the same order. The reader sets a new
    /// target, restarts the blend from the current position, and writes the streamed animator
    /// values straight in.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
        if(stream.isWriting) {
            stream.Serialize(ref pos);
            stream.Serialize(ref rot);

            stream.Serialize(ref moveX);
            stream.Serialize(ref moveY);
            stream.Serialize(ref posY);
            stream.Serialize(ref velY);
            
            stream.Serialize(ref lookAngX);
        }
        else {
            //header
            stream.Serialize(ref pos);
            stream.Serialize(ref rot);

            stream.Serialize(ref moveX);
            stream.Serialize(ref moveY);
            stream.Serialize(ref posY);
            stream.Serialize(ref velY);

            stream.Serialize(ref lookAngX);

            latestCorrectPos = pos;
            onUpdatePos      = rg.position;

            // Rotation targets are taken only after the 0.5 s delay set in Start.
            if(flagForRotError) {
                latestCorrectRot = rot;
                onUpdateRot      = rg.rotation;
            }
            
            anim.SetFloat(AnimParam.moveX, moveX);
            anim.SetFloat(AnimParam.moveY, moveY);
            anim.SetFloat(AnimParam.posY,  posY);
            anim.SetFloat(AnimParam.velY,  velY);

            fraction = 0;
        }
    }

    /// <summary>
    /// Runs on the owner for one joining client and sends only to it the faction, layer weight, hp
    /// and score, skin, and held item.
    /// </summary>
    [PunRPC] void Rpc_requestSync(PhotonPlayer _requester){
        pView.RPC("Rpc_syncFaction", _requester, (int)faction);

        pView.RPC("Rpc_syncWeight1", _requester, layer1Weight);
        pView.RPC("Rpc_syncHpInit", _requester, hp.c, hp.m, score);
        pView.RPC("Rpc_setSkin", _requester, s.skins[s.skinIdx].na, s.skins[s.skinIdx].gr, s.l);
        if(btnThings[0]) {
            SlotItemS is_ = btnThings[0].s;
            pView.RPC("Rpc_equip", _requester, is_.path, is_.slot, is_.l, is_.skinS.na, is_.skinS.gr);
        }
    }

    [PunRPC] void Rpc_toggle(bool _isOn){
        Toggle(_isOn);
        if(!_isOn) {
            // Writing state directly, not through SetState, clears Dead, which SetState would
            // refuse to leave; a hidden pawn is then ready for Respawn.
            state = State.Idle;
        }
    }
    
    [PunRPC] void Rpc_syncFaction(int _faction){
        SetFaction((Faction)_faction);
    }

    [PunRPC] public void Rpc_setSkin(string _skin, int _gr, int _lv){
        skin = GameInfo.GetSkinPrefab(_skin);
        bodyHuman.ChangeSkin(skin, (Grade)_gr, isLocal);
    }

    [PunRPC] void Rpc_syncWeight1(float _weight){
        layer1Weight = _weight;
    }

    [PunRPC] void Rpc_syncType(int _type, bool _checkType){
        type = _type;
        anim.SetInteger(AnimParam.type, _type);
        // The trigger makes the animator re-check the type; passing false just updates the value.
        if(_checkType){
            anim.SetTrigger(AnimParam.checkType);
        }
    }
    
    [PunRPC] void Rpc_animPlay(string _clip, int _layer){
        anim.Play(_clip, _layer);
    }

    [PunRPC] void Rpc_animCrossFade(string _clip, float _duration, int _layer){
        anim.CrossFade(_clip, _duration, _layer);
    }

    [PunRPC] void Rpc_animCrossFade(string _clip, float _duration, int _layer, float _nTime){
        anim.CrossFade(_clip, _duration, _layer, _nTime);
    }

    /// <summary>
    /// Late joiners receive hp and score here. A pawn that is already dead is hidden at once.
    /// </summary>
    [PunRPC] void Rpc_syncHpInit(float _hpC, float _hpM, float _score){
        hp.c  = _hpC;
        hp.m  = _hpM;
        score = _score;
        GameManager.ins.OnHpChanged(this);
        GameManager.ins.OnScoreChanged(this);

        if(hp.c <= 0) {
            Toggle(false);
        }
    }

    [PunRPC] void Rpc_syncHp(float _hpC, float _hpM){
        // Once Dead, hp updates are ignored, so repeated broadcasts cannot trigger death twice.
        if(state==Controllable.State.Dead) {
            return;
        }

        hp.c = _hpC;
        hp.m = _hpM;
        GameManager.ins.OnHpChanged(this);

        if(hp.c <= 0) {
            Rpc_onDie(null);
        }
    }

    [PunRPC] void Rpc_syncHp(float _hpC, float _hpM, int _attackerPid, float _attackerScore){
        if(state==Controllable.State.Dead) {
            return;
        }

        hp.c = _hpC;
        hp.m = _hpM;
        // The attacker is found among exposed controllables by view id. If none matches, the score
        // update is skipped and death comes with no killer.
        Controllable attackerCtrl = GameManager.ins.GetExposedCtrls().Find(x=>x.pView.viewID==_attackerPid);
        GameManager.ins.OnHpChanged(this);
        if(attackerCtrl) {
            attackerCtrl.score = _attackerScore;
            GameManager.ins.OnScoreChanged(attackerCtrl);
        }

        if(hp.c <= 0) {
            Rpc_onDie(attackerCtrl);
        }
    }

    public override void SyncRecord() {
        pView.RPC("Rpc_syncRecord", PhotonTargets.All, kills, deaths, score);
    }

    [PunRPC] void Rpc_syncRecord(int _kills, int _deaths, float _score) {
        kills  = _kills;
        deaths = _deaths;
        score  = _score;
        GameManager.ins.OnScoreChanged(this);
    }

    [PunRPC] void Rpc_onAttackSuccess(int _attackedPId, float _dmg, int _dmgType){
        // Only the attacker's own client scores and shows the hit mark. Damage to scene-owned
        // pawns is worth half.
        if(!isLocal) {
            return;
        }

        PawnHuman other = (PawnHuman)GameManager.ins.GetCtrls().Find(x => x.pView.viewID==_attackedPId);

        if(other.pView.isSceneView) {
            scoreByDmg += _dmg*0.5f;
        }
        else {
            scoreByDmg += _dmg;
        }

        CrossHair.ins.ShowHitMark(other.icon, other.uiMarkCtrl.displayedName, _dmg, other.hp.m, other.hp.c, (DmgType)_dmgType);
    }

    [PunRPC] void Rpc_onHit(int _attackerPId, float _dmg, Vector3 _force, float _offensePoint, int _dmgType) {
        bool guard = false;
        // A hit is guarded when button 0 holds a defending weapon whose defense point is at least
        // the attack's offense point. A guarded hit does no damage and only shakes the local
        // camera.
        WeaponHuman wpn = (WeaponHuman)btnThings[0];
        if(wpn!=null) {
            float defPoint = (wpn.isOnDefense) ? wpn.defensePoint : 0;
            guard = (defPoint >= _offensePoint);
        }

        if(guard) {
            if(isLocal) {
                CamEffect.ins.DoHitShake(0.3f, 0.6f, 0.5f, 0.02f, 30);
            }
            _force *= 0.3f;
        }
        else {
            // A new hit restarts the reaction, dropping any knockback still in progress.
            if(cor_onHit != null) {
                StopCoroutine(cor_onHit);
            }
            cor_onHit = StartCoroutine( IEnum_onHit( new DmgInfo {
                from = GameManager.ins.GetCtrls().Find(x => x.pView.viewID == _attackerPId), dmg = _dmg, force = _force, dmgType = (DmgType)_dmgType
            }));
        }
    }

    Coroutine cor_onHit;
    /// <summary>
    /// Computes the new hp without writing it; the Rpc_syncHp broadcast applies it on every client,
    /// including this one. It also credits the attacker, shakes the local camera and plays a
    /// reaction picked by force.
    /// </summary>
    IEnumerator IEnum_onHit(DmgInfo _d) {
        float hpC_         = hp.c - _d.dmg;
        bool  isAlive      = hpC_ > 0;
        State lastState    = state;
        rg.velocity        = _d.force;

        if(isAlive) {
            bodyHuman.OnHit();
        }
        else {
            if(isLocal) {
                UiControl.ins.OnLocalCtrlDead();
            }
            if(equipedSi){
                equipedSi.StopAllCoroutines();
            }
        }

        // The attacker's score grows by the damage, at half rate when the victim is scene-owned.
        // Only player attackers get a hit mark, as the next comment notes.
        if(_d.from!=null) {
            if(pView.isSceneView) {
                _d.from.score += _d.dmg*0.5f;
            }
            else {
                _d.from.score += _d.dmg;
            }

            if(_d.from.isExposed && !_d.from.pView.isSceneView) { // a bot (scene view) has no owner to send the hit mark to
                _d.from.pView.RPC("Rpc_onAttackSuccess", _d.from.pView.owner, pView.viewID, _d.dmg, (int)_d.dmgType);
            }
            pView.RPC("Rpc_syncHp", PhotonTargets.All, hpC_, hp.m, _d.from.pView.viewID, _d.from.score);
        }
        else {
            pView.RPC("Rpc_syncHp", PhotonTargets.All, hpC_, hp.m);
        }

        if(isLocal) {
            // Shake grows with damage and force and is capped at 0.6: 5 damage with force 10 gives
            // 0.35 + 0.1 = 0.45.
            float shake = System.Math.Min(_d.dmg*0.07f + _d.force.magnitude*0.01f, 0.6f);
            
            if(_d.dmgType == DmgType.Debuff) {
                CamEffect.ins.DoHitShake(shake*0.03f,   shake*3,  shake, 0.02f, 30);
            }
            else {
                CamEffect.ins.DoHitShake(shake*0.1f,   shake*10,  shake, 0.02f, 30);
            }

            // Local input stays off until the reaction ends, either when a living pawn recovers
            // below or until Respawn.
            UiControl.ins.isUpdateLocalInput = false;
            UiControl.ins.ApplyDmgEffect();
        }
        else {
            ai.OnAttacked(_d.from);
        }


        // Force below 3 does nothing to a living pawn and kneels a dead one.
        if(_d.force.magnitude < 3) {
            if(isAlive) {
                //do nothing.
            }
            else {
                SetState(Controllable.State.KnockBack);
                pView.RPC("Rpc_animCrossFade", PhotonTargets.All, "deadKneel", 0.1f, 0);
                SetState(Controllable.State.Dead);
            }
        }
        else if(_d.force.y > 10) {
            SetState(Controllable.State.KnockBack);
            rg.useGravity       = true;
            pView.RPC("Rpc_animCrossFade", PhotonTargets.All, "fallBack0", 0.1f, 0);
            
            yield return new WaitForSeconds(0.5f);

            while(posY > 0.1f) {
                yield return new WaitForFixedUpdate();
            }
            pView.RPC("Rpc_animCrossFade", PhotonTargets.All, "fallBack2", 0.1f, 0);
            
            rg.velocity *= 0.1f;

            if(isAlive) {
                yield return new WaitForSeconds(1.5f);
                pView.RPC("Rpc_animCrossFade", PhotonTargets.All, "stand_up_from_back_3", 0.1f, 0);
                yield return new WaitForSeconds(2.5f);
            }
            else {
                SetState(Controllable.State.Dead);
            }
        }
        else {
            // Other forces stagger a living pawn for magnitude*0.02 s (force 8 gives 0.16 s) and
            // then damp its velocity to a tenth.
            if(isAlive) {
                isLoseControl = true;
                yield return new WaitForSeconds( _d.force.magnitude*0.02f );
                rg.velocity *= 0.1f;
                isLoseControl = false;
            }
            else {
                SetState(Controllable.State.KnockBack);
                yield return new WaitForSeconds( 0.2f );
                rg.velocity *= 0.1f;
                yield return new WaitForSeconds( 0.8f );
                pView.RPC("Rpc_animCrossFade", PhotonTargets.All, "deadKneel", 0.1f, 0);
                SetState(Controllable.State.Dead);
            }
        }

        if(isAlive) {
            if(isLocal) {
                UiControl.ins.isUpdateLocalInput = true;
            }

            // A pawn that was sprinting resumes sprinting; any other state returns to Idle.
            if(lastState==Controllable.State.Sprint) {
                SetState(Controllable.State.Sprint);
            }
            else {
                SetState(Controllable.State.Idle);
            }
        }
        else {
            // The dead pawn loses its collider. After 5 s, the owner hides it on all clients.
            rg.isKinematic    = !pView.isMine;
            capsuleCol.enabled = false;
            if(pView.isMine) {
                if(pView.isSceneView) {
                    ai.StopAllCoroutines();
                    yield return new WaitForSeconds(5);
                    pView.RPC("Rpc_toggle", PhotonTargets.All, false);
                }
                else {
                    yield return new WaitForSeconds(5);
                    pView.RPC("Rpc_toggle", PhotonTargets.All, false);
                }

                
            }
        }
    }

    /// <summary>
    /// Called from Rpc_syncHp on each client. It marks the pawn dead, tells the game manager and
    /// body, and then only the attacker's owner awards the kill and only the victim's owner counts
    /// the death.
    /// </summary>
    void Rpc_onDie(Controllable attackerCtrl) {
        state = Controllable.State.Dead;
        type     = 100;
        GameManager.ins.OnCtrlDie(this, attackerCtrl);
        bodyHuman.OnDie();

        if(attackerCtrl && attackerCtrl.pView.isMine) {
            RankInfo.Info rankInfo = GameInfo.ins.rankInfo.infos[s.rank];
            float score = 0;
            attackerCtrl.kills++;

            if(pView.isSceneView) {
                // Kill score is the rank score times (1 + 0.03 × level), halved for player
                // victims: rank score 100 at level 10 gives 130 for a bot and 65 for a player.
                score = rankInfo.score * (1 + 0.03f * s.l);
            }
            else {
                score = rankInfo.score * (1 + 0.03f * s.l) * 0.5f;
            }

            // Bots add kill score directly. Players keep damage and kill score apart, with score
            // as their sum.
            if(attackerCtrl.pView.isSceneView) { //ai
                attackerCtrl.score += score;
            }
            else{ //real player
                attackerCtrl.scoreByKill += score;
                attackerCtrl.score = attackerCtrl.scoreByDmg + attackerCtrl.scoreByKill;
            }
            attackerCtrl.SyncRecord();
            if(attackerCtrl.isLocal) {
                GameManager.ins.uiGamePopup.Show_killPopup(icon, uiMarkCtrl.displayedName, score, false, false);
            }
        }

        // The owner counts its death, syncs its record, and broadcasts hp again with the attacker
        // when one is known.
        if(pView.isMine) {
            deaths ++;
            SyncRecord();
            if(attackerCtrl) {
                pView.RPC("Rpc_syncHp", PhotonTargets.All, hp.c, hp.m, attackerCtrl.pView.viewID, attackerCtrl.score);
            }
            else {
                pView.RPC("Rpc_syncHp", PhotonTargets.All, hp.c, hp.m);
            }
        }
    }

    [PunRPC] void Rpc_onRespawned(){
        GameManager.ins.OnCtrlSpawn(this);
    }
    
    /// <summary>
    /// Parameters of the last equip. The local client skips an identical equip, and a skin material
    /// is rebuilt only when skin, grade or level change.
    /// </summary>
    string lastPrefabPath;
    int   lastSlotIdx = -99999;
    int   lastLv      = -99999;
    string lastSkinNa;
    int   lastSkinGr;

    [PunRPC] void Rpc_equip(string _path, int _slotIdx, int _lv, string _skinNa, int _skinGr){
        if(state==Controllable.State.Dead) {
            return;
        }

        if(isLocal && _path==lastPrefabPath && _slotIdx==lastSlotIdx && _lv==lastLv && _skinNa==lastSkinNa && _skinGr==lastSkinGr) {
            return;
        }

        Thing     pf   = Resources.Load<Thing>(_path);
        Thing     item = null;
        SlotItemS is_  = null;
        // The local or offline client reuses the instance already in the matching slot and the
        // stored record. Other copies take a pooled instance of the prefab and keep it in
        // slots[0].
        if(isLocal || !PhotonNetwork.inRoom) {
            for(int a=0; a<slots.Count; a++) {
                if(slots[a].si!=null && slots[a].si.s.path == _path && slots[a].si.s.slot == _slotIdx) {
                    item = (Thing)slots[a].si;
                }
            }
            is_ = s.thingSs.Find(x=>x.path==_path && x.slot==_slotIdx);
        }
        
        if(item==null){
            item                 = PoolManager.ins.GetObjectFromPool(pf.transform, Vector3.zero, Quaternion.identity).GetComponent<Thing>();
            item.s.p             = pf;
            slots[0].si          = item;
        }
        
        if(is_==null) {
            is_ = item.s;
        }

        item.s   = is_;
        item.InitInstance(this, is_);
        item.OnAppliedAtBtn(this, 0);

        if(_skinNa!=lastSkinNa || _skinGr!=lastSkinGr || _lv!=lastLv) {
            Skin skinP = GameInfo.GetSkinPrefab(_skinNa);
            item.GetComponent<TestSkinTexMerge>().ApplySkinMat(skinP, (Grade)_skinGr);
        }

        // From Idle, the base layer first crossfades to a gun-down or locomotion pose. Every state
        // then sets the item's layer 1 pose, fps mesh flag, type and spine offset.
        switch(state) {
            case Controllable.State.Idle: {
                switch(item.type) {
                    case Thing.Type.Pistol:
                    case Thing.Type.AutomaticRifle:
                    case Thing.Type.ManualRifle:
                    case Thing.Type.SniperRifle:
                    case Thing.Type.GLauncher:
                    case Thing.Type.Rpg: 
                    case Thing.Type.CrossBow: {
                        if(PhotonNetwork.inRoom) {
                            pView.RPC("Rpc_animCrossFade", PhotonTargets.All, "Rifle_Idle_GunDown", 0f, 0);
                        }
                        else {
                            Rpc_animCrossFade("Rifle_Idle_GunDown", 0, 0);
                        }
                        break;
                    }

                    default: {
                        if(PhotonNetwork.inRoom) {
                            pView.RPC("Rpc_animCrossFade", PhotonTargets.All, "Loco", 0f, 0);
                        }
                        else {
                            Rpc_animCrossFade("Loco", 0, 0);
                        }
                        break;
                    }
                }
                // The item's pose, type, spine offset and speed follow as in any other state.
                goto default;
            }

            default: {
                switch(item.type) {
                    case Thing.Type.Pistol:
                    case Thing.Type.AutomaticRifle:
                    case Thing.Type.ManualRifle:
                    case Thing.Type.SniperRifle:
                    case Thing.Type.GLauncher:
                    case Thing.Type.Rpg: 
                    case Thing.Type.Bow:
                    case Thing.Type.CrossBow: {
                        pView.RPC("Rpc_animPlay", PhotonTargets.All, "Rifle_Idle", 1);
                        
                        layer1Weight       = 1;
                        isEquipHasFpsMesh  = true;

                        Rpc_syncType(2, true);
                        spineOffset = spineOffsetForGun;
                        break;
                    }

                    case Thing.Type.Melee: {
                        pView.RPC("Rpc_animCrossFade", PhotonTargets.All, "melee001_idle", 0f, 1); //anim
                        
                        layer1Weight       = 1;
                        isEquipHasFpsMesh  = false;

                        Rpc_syncType(1, true);
                        spineOffset        = spineOffsetForGun;
                        break;
                    }

                    case Thing.Type.Knife: {
                        pView.RPC("Rpc_animCrossFade", PhotonTargets.All, "knife001_idle", 0.05f, 1); //anim
                        
                        layer1Weight       = 1;
                        isEquipHasFpsMesh  = false;

                        Rpc_syncType(1, true);
                        spineOffset = new Vector3(0, 90, 0);
                        break;
                    }

                    case Thing.Type.Flash: {
                        pView.RPC("Rpc_animCrossFade", PhotonTargets.All, "flash001_idle", 0f, 1); //anim
                        
                        layer1Weight       = 1;
                        isEquipHasFpsMesh  = false;

                        Rpc_syncType(1, true);
                        spineOffset = new Vector3(0, 90, 0);
                        break;
                    }

                    case Thing.Type.Grenade: {
                        pView.RPC("Rpc_animCrossFade", PhotonTargets.All, "Idle_throw_001", 0f, 1); //anim
                        
                        layer1Weight       = 1;
                        isEquipHasFpsMesh  = false;

                        Rpc_syncType(1, true);
                        spineOffset = new Vector3(0, 90, 0);
                        break;
                    }

                    case Thing.Type.FpsThrow: {
                        pView.RPC("Rpc_animCrossFade", PhotonTargets.All, "Idle_throw_001", 0f, 1); //anim
                        
                        layer1Weight       = 1;
                        isEquipHasFpsMesh  = true;

                        Rpc_syncType(1, true);
                        spineOffset        = new Vector3(0, 90, 0);
                        break;
                    }

                    case Thing.Type.FpsFist: {
                        layer1Weight       = 0;
                        isEquipHasFpsMesh  = true;
                       
                        Rpc_syncType(0, true);
                        spineOffset = new Vector3(0, 90, 0);
                        break;
                    }

                    case Thing.Type.FpsMelee: {
                        pView.RPC("Rpc_animCrossFade", PhotonTargets.All, "melee001_idle", 0f, 1); //anim
                        
                        layer1Weight       = 1;
                        isEquipHasFpsMesh  = true;

                        Rpc_syncType(1, true);
                        spineOffset = new Vector3(0, 90, 0);
                        break;
                    }

                    case Thing.Type.FpsKnife: {
                        pView.RPC("Rpc_animCrossFade", PhotonTargets.All, "knife001_idle", 0f, 1); //anim
                        
                        layer1Weight       = 1;
                        isEquipHasFpsMesh  = true;

                        Rpc_syncType(1, true);
                        spineOffset = new Vector3(0, 90, 0);
                        break;
                    }
                    
                    default: {
                        layer1Weight       = 0;
                        isEquipHasFpsMesh  = false;
                        Rpc_syncType(0, true);
                        spineOffset = new Vector3(0, 90, 0);
                        break;
                    }
                }

                // Heavier items slow the pawn: mass 2 or less keeps 1, mass 4 gives 0.75, and mass
                // 6 or more gives 0.5, because Lerp clamps its factor.
                moveSpeedFactor_byEquiped = Mathf.Lerp(1, 0.5f, (ActorStatic.GetMass(item.s) - 2)*0.25f);

                break;
            }
        }

        lastPrefabPath   = _path;
        lastSlotIdx      = _slotIdx;
        lastLv           = _lv;
        lastSkinNa       = _skinNa;
        lastSkinGr       = _skinGr;
        equipedSi        = item;
    }
    
    /// <summary>
    /// Clears the held item on every copy, but only non-owner copies return it to the pool. The
    /// owner's instance stays in its slot for reuse.
    /// </summary>
    [PunRPC] void Rpc_unequip() {
        if(btnThings[0] == null) {
            return;
        }

        Thing item = btnThings[0];
        item.OnClearedFromBtn(this);
        
        if(!pView.isMine) {
            PoolManager.ins.ReturnObjToPool(item.tr);
        }
    }
    
    [PunRPC] public void Rpc_rideIn(int _ridePViewId) {
        // The ride is found by view id among all Ride objects in the scene.
        Ride ride = FindObjectsOfType<Ride>().ToList().Find(x=>x.pView.viewID==_ridePViewId);
        ride.GetIn(this);
    }

    [PunRPC] public void Rpc_rideOut(int _ridePViewId) {
        Ride ride = FindObjectsOfType<Ride>().ToList().Find(x=>x.pView.viewID==_ridePViewId);
        ride.GetOut();
    }

    /// <summary>
    /// Shots are replayed through the held weapon on receiving copies; with nothing held the call
    /// is dropped.
    /// </summary>
    [PunRPC] void Rpc_shotOneBullet(Vector3 _pos, Quaternion _rot, float _shotSpeed) {
        if(btnThings[0]) {
            ((WeaponHuman)btnThings[0]).OnRpc_shotOneBullet(_pos, _rot, _shotSpeed);
        }
    }

    [PunRPC] void Rpc_shotMutipleBullets(Vector3 _pos, Quaternion _rot, int _shotCnt, float _randAngOffset, float _shotSpeed) {
        if(btnThings[0]) {
            ((WeaponHuman)btnThings[0]).OnRpc_shotMutipleBullets(_pos, _rot, _shotCnt, _randAngOffset, _shotSpeed);
        }
    }
    #endregion
}
