/*
 * Runs a weapon held by a human pawn: equipping it on a button, handling press and release per
 * weapon Type, firing, melee sweeps, throws and reloads. InitInstance binds the owner, the camera
 * and the shared damage template d. OnAppliedAtBtn shows the first-person model for a local owner
 * and the third-person model otherwise. Use routes input into aiming, fire coroutines, swings or
 * throws, and shots go out as Photon RPCs to all clients, whose OnRpc_ handlers spawn pooled shots
 * from p_shot carrying d. Update eases the first-person model toward pose targets and decays
 * recoil through recoilT. IEnum_reload moves rounds from ammoS into ammoInMag, and canFire and
 * isOnReload gate Use while it runs.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;

/// <summary>
/// One component serves guns, bows, throwables and melee types; the inherited type field picks the
/// branch in InitInstance, Use and CancleUse.
/// </summary>
public class WeaponHuman : WeaponBase
{
    /// <summary>
    /// First- and third-person models. They can be parented away from this object, so
    /// OnRemovedFromSlot brings them back under tr and OnDestroy destroys them explicitly.
    /// </summary>
    public Transform fpsWeapon, tpsWeapon;
    /// <summary>
    /// Origin and aim reference for every shot in Shot; for a remote owner OnAppliedAtBtn attaches
    /// it under fireRootTps, so shots start from the third-person model.
    /// </summary>
    [SerializeField] private Transform fireRoot;
    [SerializeField] private Transform fireRootTps;
    /// <summary>
    /// Played on each single-shot RPC; the multi-bullet handler plays it without a null check, so
    /// weapons that fire several bullets need it assigned.
    /// </summary>
    [SerializeField] private ParticleSystem muzzlePtc;

    //#####
    [SerializeField] private bool isZoomAtAutoShot = true;
    /// <summary>
    /// One or less sends the single-bullet RPC with accuracy jitter; anything larger sends the
    /// multi-bullet RPC instead.
    /// </summary>
    [SerializeField] private int bulletsPerShot = 1;
    /// <summary>
    /// Field of view handed to CamEffect.SetFov when the weapon is equipped or leaves zoom;
    /// fovOnZoom is used while aiming.
    /// </summary>
    [SerializeField] private float fovOnIdle = 50;
    [SerializeField] private float fovOnZoom = 12;
    /// <summary>
    /// Scale recoilCurve's value into a backward z kick on the first-person model and a pitch kick
    /// on its rotation.
    /// </summary>
    [SerializeField] private float recoilPosFactor = 0.04f;
    [SerializeField] private float recoilAngFactor = 1;
    /// <summary>
    /// How fast recoilT runs along recoilCurve per second of Update time.
    /// </summary>
    [SerializeField] private float recoiSpeedFactor = 12;
    /// <summary>
    /// Scales the DoHitShake arguments in Shot: at 1 the call gets 0.02 and 5.
    /// </summary>
    [SerializeField] private float camShakeFactor = 1;
    //#####

    #region onDefense
    private bool _isOndefense;
    /// <summary>
    /// Setting the property, not _isOndefense, is what turns the owner's shield collider on or off.
    /// </summary>
    [HideInInspector]
    public bool isOnDefense
    {
        get { return _isOndefense; }
        set
        {
            _isOndefense = value;
            // The shield collider follows every assignment, so raising and lowering a guard each
            // need one write here.
            human.shieldBoxCol.gameObject.SetActive(_isOndefense);
        }
    }
    #endregion
    /// <summary>
    /// Handle of the running automatic-fire loop; release, CancleUse and IEnum_reload stop it
    /// through this handle.
    /// </summary>
    private Coroutine cor_automaticFire;
    /// <summary>
    /// When set, a local owner's OnAppliedAtBtn starts IEnum_autoFire, which presses and releases
    /// Use by itself.
    /// </summary>
    [SerializeField] private bool isAutoFire;
    /// <summary>
    /// When set, Update only feeds the animator's speed parameter and leaves the model's pose and
    /// recoil to the animator.
    /// </summary>
    [SerializeField] private bool isFullyAniControlled;
    /// <summary>
    /// Fires along fireRoot's own rotation instead of toward the camera point or a target.
    /// </summary>
    [SerializeField] private bool forceShotTowardFireRoot;
    /// <summary>
    /// hasScope lets TryToggleScope show the crosshair scope and hide renders_onScopeDisable;
    /// hasAimBtn shows or hides the on-screen aim button on equip.
    /// </summary>
    [SerializeField] private bool hasScope, hasAimBtn;
    /// <summary>
    /// Checked on release of button 0 for the single-shot group; pressing button 0 without toggled
    /// aim sets it.
    /// </summary>
    bool isFireAfterBtn0Release = true;
    /// <summary>
    /// Model of the loaded round: shown on equip only when the magazine has rounds, hidden after a
    /// single shot or an empty reload, shown again during reload.
    /// </summary>
    [SerializeField] private GameObject ammoToHide;
    /// <summary>
    /// Delay after a normal local reload starts before ammoToHide is shown again.
    /// </summary>
    [SerializeField] private float ammoToHideDurationOnReload = 0.5f;
    /// <summary>
    /// Sampled at recoilT; Shot and swings set recoilT to 0, so each kick plays the curve from its
    /// start.
    /// </summary>
    [SerializeField] AnimationCurve recoilCurve;

    /// <summary>
    /// Settings for reloading one round at a time, with a clip for each round and one for the
    /// close.
    /// </summary>
    [Serializable]
    public class VaultActionInfo
    {
        /// <summary>
        /// Selects the round-by-round branch of IEnum_reload over the single normal reload.
        /// </summary>
        public bool isVaultAction;
        public AudioClip aClip_reloadOnce, aClip_reloadLast;
    }
    /// <summary>
    /// Its isVaultAction flag picks the reload branch in IEnum_reload.
    /// </summary>
    [SerializeField] VaultActionInfo valutActionInfo;

    /// <summary>
    /// Ejected-shell settings; a shell is spawned in Shot only when shellTr is set.
    /// </summary>
    [Serializable]
    public class ShellInfo
    {
        public Transform shellTr;
        public Transform shellRoot;
        /// <summary>
        /// Captured in Awake, so the random tilt Shot applies each time starts from the rest
        /// rotation and does not build up.
        /// </summary>
        [HideInInspector]
        public Quaternion initShellRootRot;
        /// <summary>
        /// Scales shellRoot's forward vector into the value sent to the shell's Init message.
        /// </summary>
        public float shellPower=1f;
    }
    [SerializeField] ShellInfo shellInfo;


    #region Melee
    //-----------------------------------------
    [FoldoutGroup("Melee", expanded: false)]
    [SerializeField] private Transform origin;
    [FoldoutGroup("Melee", expanded: false)]
    [SerializeField] private float length;
    /// <summary>
    /// Pooled effect spawned at each melee impact point, turned so its forward follows the surface
    /// normal.
    /// </summary>
    [FoldoutGroup("Melee", expanded: false)]
    [SerializeField] private Transform p_hit;
    //-----------------------------------------
    #endregion
    #region FpsTransform
    //-----------------------------------------
    [FoldoutGroup("FpsTransform",expanded: false)]
    [SerializeField] private Vector3 lPos_normal, lAng_normal,
        lPos_zoom, lAng_zoom,
        lPos_sprint, lAng_sprint,
        lPos_reload, lAng_reload;

    /// <summary>
    /// Renderers switched off while the scope overlay is on and back on when it closes.
    /// </summary>
    [FoldoutGroup("FpsTransform", expanded: false)]
    [SerializeField] Renderer[] renders_onScopeDisable;
    //-----------------------------------------
    #endregion

    bool isAimBtnOn, isOnUse;
    /// <summary>
    /// Aiming that lasts only while button 0 is held, as opposed to the toggled isAimBtnOn; a
    /// single shot on release clears it.
    /// </summary>
    bool isAimByPressBtn0;
    [HideInInspector]
    public bool isOnReload;
    /// <summary>
    /// The last pooled shot spawned by an RPC handler.
    /// </summary>
    Shot shot;
    PawnHuman human;
    RaycastHit hit;
    public Animator fpsAnim;

    /// <summary>
    /// Critical multiplier rolled at the start of each swing and passed to every hit of that swing.
    /// </summary>
    private float critcalRateVal;
    /// <summary>
    /// Direction chosen in Shot before accuracy jitter is added.
    /// </summary>
    Quaternion shotRot;
    /// <summary>
    /// Running swing; the Hand release branch refuses a new punch while it is set, and
    /// IEnum_meleeAttack clears it at its end.
    /// </summary>
    Coroutine co_meleeAttack;
    /// <summary>
    /// Id of the delayed weight reset after a punch, so a new Hand press can cancel it.
    /// </summary>
    int ltId;
    /// <summary>
    /// Damage template shared by all shots of this weapon; Shot rewrites crtRate and the
    /// single-bullet handler rewrites force before each Init.
    /// </summary>
    DmgInfo d;
    Actor dummyTarget;
    /// <summary>
    /// Running repeated-swing loop for the first-person melee types.
    /// </summary>
    Coroutine co_autoMelee;

    protected override void Awake()
    {
        // The base class fills inherited parts such as rg, tr and pView before this method uses rg
        // and fpsWeapon.
        base.Awake();
        if (fpsWeapon)
        {
            fpsAnim = fpsWeapon.GetComponentInChildren<Animator>();
            // The first-person model stays hidden until OnAppliedAtBtn shows it for a local owner.
            fpsWeapon.gameObject.SetActive(false);

            if (shellInfo.shellTr)
            {
                // Read only when shellTr is set, so shellRoot must be assigned with it.
                shellInfo.initShellRootRot = shellInfo.shellRoot.localRotation;
            }
        }
        // Update stays off until InitInstance enables it for a local owner that has a first-person
        // model, since Update drives fpsWeapon and curCam.
        enabled = false;
    }
    #region timers
    //-------------------------
    float recoilT=1;
    //-------------------------
    #endregion
    bool canFire=true;

    /// <summary>
    /// Runs only for a local owner with a first-person model: either feeds the animator or eases
    /// the model toward the pose of the current state plus recoil.
    /// </summary>
    void Update()
    {
        if (isFullyAniControlled)
        {
            // Any state but Sprint counts as walk or stand here.
            switch (human.state)
            {
                default:
                    // Input magnitude above 0.1 counts as moving, so stick noise does not set the
                    // walk speed.
                    if (human.control.curInput.move.magnitude > 0.1f)
                    {
                        fpsAnim.SetFloat("speed",1);
                    }
                    else
                    {
                        fpsAnim.SetFloat("speed",0);
                    }
                break;
                case Controllable.State.Sprint:
                    fpsAnim.SetFloat("speed", 2);
                break;
            }
        }
        else
        {
            float dt = Time.deltaTime;
            // At a recoiSpeedFactor of 12 and 60 frames per second recoilT grows by about 0.2 a
            // frame, so a kick runs the curve from 0 to 1 in about five frames.
            recoilT += dt * recoiSpeedFactor;
            // Negative z pushes the model back toward the camera by the curve value times
            // recoilPosFactor.
            Vector3 recoilAddPos = new Vector3(0,0,-recoilCurve.Evaluate(recoilT)*recoilPosFactor);
            Quaternion recoilAddRot = Quaternion.Euler(-recoilCurve.Evaluate(recoilT) * recoilAngFactor, 0, 0);
            // The camera kick uses a fixed 0.6 scale, independent of recoilAngFactor.
            curCam.SetRecoil(Quaternion.Euler(-recoilCurve.Evaluate(recoilT) * 0.6f, 0, 0));
            // The reload pose takes priority over every state and gets no recoil added.
            if (isOnReload)
            {
                // Lerp by dt*10 covers a fixed share of the remaining distance each frame, about a
                // sixth at 60 frames per second, giving an easing that slows near the target.
                fpsWeapon.localPosition =Vector3.Lerp(fpsWeapon.localPosition,lPos_reload,dt*10) ;
                fpsWeapon.localRotation = Quaternion.Lerp(fpsWeapon.localRotation  , Quaternion.Euler(lAng_reload),dt*10);
            }
            else
            {
                switch (human.state)
                {
                    default:
                        // Aiming eases twice as fast (dt*10) as the normal pose (dt*5).
                        if (human.isOnAim)
                        {
                            // The kick is written into localPosition, so the next frame's Lerp
                            // starts from the kicked pose and eases it back.
                            fpsWeapon.localPosition =Vector3.Lerp(fpsWeapon.localPosition,lPos_zoom,dt*10) +recoilAddPos;
                            fpsWeapon.localRotation = Quaternion.Lerp(fpsWeapon.localRotation  , Quaternion.Euler(lAng_zoom),dt*10)* recoilAddRot;
                        }
                        else
                        {
                            fpsWeapon.localPosition =Vector3.Lerp(fpsWeapon.localPosition,lPos_normal,dt*5) +recoilAddPos;
                            fpsWeapon.localRotation = Quaternion.Lerp(fpsWeapon.localRotation  , Quaternion.Euler(lAng_normal),dt*5)* recoilAddRot;
                        }
                    break;
                    case Controllable.State.Sprint:
                        // The sprint pose gets no recoil added.
                        fpsWeapon.localPosition = Vector3.Lerp(fpsWeapon.localPosition, lPos_sprint, dt*7);
                        fpsWeapon.localRotation = Quaternion.Lerp(fpsWeapon.localRotation  , Quaternion.Euler(lAng_sprint),dt*7);
                    break;
                }
            }
        }
    }
    public override void OnDestroy()
    {
        // Removes delayed calls tied to this object, such as the shell sound and the punch weight
        // reset, so none runs after the object is gone.
        LeanTween.cancel(gameObject);

        // Both models can sit under other parents, so they would not be destroyed along with this
        // object.
        if (fpsWeapon) Destroy(fpsWeapon.gameObject);
        if (tpsWeapon) Destroy(tpsWeapon.gameObject);
    }
    #region ownership
    //-----------------------------------------------------------------
    public override void OnRemovedFromSlot()
    {
        // Returns each model under the item's own transform and hides it, so it no longer follows
        // the pawn's body.
        if (fpsWeapon)
        {
            fpsWeapon.SetParent(tr);
            fpsWeapon.gameObject.SetActive(false);
        }

        if (tpsWeapon)
        {
            tpsWeapon.SetParent(tr);
            tpsWeapon.gameObject.SetActive(false);
        }
    }
    public void ResetState()
    {
        // Clears the fire gate and reload flag, which a stopped reload or throw coroutine could
        // leave set.
        canFire = true;
        isOnReload = false;
        InitAmmoS(true);
    }
    /// <summary>
    /// Filled in InitInstance only when the owner has control; Update, Shot and IEnum_autoFire read
    /// curCamTr.
    /// </summary>
    Cam curCam;
    Transform curCamTr;
    /// <summary>
    /// Binds the weapon to its owner: audio source, camera, physics off, both models hidden, and
    /// the damage template d for types that shoot or throw.
    /// </summary>
    public override SlotItem InitInstance(Controllable _owner, SlotItemS _s)
    {
        base.InitInstance(_owner, _s);

        // The owner must be a PawnHuman; any other Controllable makes this cast throw.
        human = (PawnHuman)_owner;
        aSource_shot = human.aSource_weapon;
        if (human.control)
        {
            curCam = human.control.curCam;
            curCamTr = curCam.camTr;
        }
        // Starting at 1 samples the curve there rather than at its start, so equipping gives no
        // kick.
        recoilT = 1;
        // Held items are moved by their parent, not by physics.
        rg.useGravity = false;
        rg.isKinematic = true;

        if (tpsWeapon)
        {
            // includeInactive: the item is inactive here (Slot.MoveTo).
            tpsWeapon.GetComponentInChildren<Collider>(true).enabled = false;
            // Both models start hidden; OnAppliedAtBtn decides which one to show.
            tpsWeapon.gameObject.SetActive(false);
        }
        if (fpsWeapon)
        {
            fpsWeapon.gameObject.SetActive(false);
            // Only a local owner's Update runs, since it drives the first-person model and the
            // camera.
            if (human.isLocal) enabled = true;
        }


        switch (type)
        {
            // Pure melee, ammo and hand types build no d, since their hits send a DmgInfo made per
            // swing.
            case Type.Melee:
            case Type.Knife:
            case Type.Ammo:
            case Type.Hand:
            break;
            case Type.Grenade:
            case Type.FpsThrow:
                // Throwables always use overridePShot as their projectile.
                p_shot = overridePShot;
                d = new DmgInfo
                {
                    dmg = power.c,
                    p = p_shot,
                    from = human,
                    offensePoint = offensePoint,
                    speed = shotSpeed.c
                };
            break;
            default:
            // d is built only when shotSpeed exists; otherwise it keeps whatever value it had.
            if (shotSpeed != null)
            {
                d = new DmgInfo
                {
                    dmg = power.c,
                    p = p_shot,
                    from = human,
                    offensePoint = offensePoint,
                    speed = shotSpeed.c
                };
            }
            else
            {

            }
            break;
        }
        return this;
    }
    /// <summary>
    /// Puts the weapon on button _btnIdx: registers it, restores skill slots and shows the right
    /// model for a local owner, or attaches the third-person model for a remote one.
    /// </summary>
    public override void OnAppliedAtBtn(Controllable _ctrl, int _btnIdx)
    {
        gameObject.SetActive(true);
        human.btnThings[_btnIdx] = this;
        s.btn = _btnIdx;

        // The ready sound plays only when the pawn is in a state other than Idle.
        if (human.state != Controllable.State.Idle)
        {
            human.aSource.PlayOneShot(ac_ready);
        }

        if (human.isLocal)
        {
            // The local owner's active-skill slots are rebuilt from the skills socketed in this
            // weapon.
            List<Slot> activeSkillSlots = human.slots.FindAll(x => x.type == Slot.Type.ActiveSkill);
            //remove
            for (int i = 0; i < activeSkillSlots.Count; i++)
            {
                // Existing skill items are destroyed first, so skills from the previous weapon do
                // not stay.
                if (activeSkillSlots[i].si != null)
                {
                    Destroy(activeSkillSlots[i].si.gameObject);
                    activeSkillSlots[i].si = null;
                }
            }
            //set active skills    s.socketeds[i] -> activeSkillSlots[i]
            for (int i = 0; i < s.socketeds.Count; i++)
            {
                // A socketed path with no saved skill leaves its slot empty.
                SlotItemS _ss = human.s.skillSs.Find(x => x.path == s.socketeds[i]);
                if (_ss != null)
                {
                    _ss.ins = null;
                    _ss.p = Resources.Load<SlotItem>(_ss.path); // the saved skill's prefab, to make its slot item from
                    activeSkillSlots[i].SetSlotItemInThisSlot(human, _ss, null);
                }
                else
                {
                }
            }
            // Shows a localized hint: hold-to-fire for automatic rifles, aim-on-press and
            // fire-on-release for the rest.
            switch (type)
            {
                case Type.AutomaticRifle:
                Jui.ins.ShowToast(Jui.Type.Notice, JLang.Get("fire on A1 pressed.", "A1버튼을 누르고 있으면 발사됩니다."));
                break;
                default:
                Jui.ins.ShowToast(Jui.Type.Notice, JLang.Get("fire on A1 released.", "A1버튼을 누를 때 조준, 땔 때 발사됩니다."));
                break;
            }
            if (fpsWeapon)
            {
                // The first-person path: idle field of view, animator on, body in Fps mode and the
                // model attached to fpsMeshRoot at the normal pose.
                CamEffect.ins.SetFov(fovOnIdle,10);
                fpsAnim.enabled = true;
                human.bodyHuman.SetMode(Body.Mode.Fps);
                fpsWeapon.gameObject.SetActive(true);
                JMethod.AttachTo(fpsWeapon.gameObject, human.fpsMeshRoot, lPos_normal, lAng_normal, Vector3.one);

                if (tpsWeapon)
                {
                    tpsWeapon.gameObject.SetActive(false);
                }

                if (ammoToHide)
                {
                    ammoToHide.SetActive((ammoInMag.v> 0));
                }
            }
            else
            {
                // Without a first-person model, the Tps body mode and model appear 0.2 seconds
                // later.
                LeanTween.delayedCall(0.2f, () =>
                {
                    human.bodyHuman.SetMode(Body.Mode.Tps);
                    if (tpsWeapon)
                    {
                        tpsWeapon.gameObject.SetActive(true);
                    }
                });
            }

            

            //uiControl
            UiShortCutManager.ins.UpdateAllShortcusts();
            UiControl.ins.r.btn_aim.gameObject.SetActive(hasAimBtn);
            //
            if (isAutoFire)
            {
                StopAllCoroutines();
                StartCoroutine("IEnum_autoFire");
            }
        }
        else
        {
            // A remote pawn shows the third-person model in its right-hand root with its collider
            // off.
            if (tpsWeapon)
            {
                tpsWeapon.GetComponentInChildren<Collider>(true).enabled = false; // the model is still inactive here (InitInstance)
                JMethod.AttachTo(tpsWeapon.gameObject, human.bodyHuman.handREquipRoot, Vector3.zero, Vector3.zero, tpsWeapon.localScale);
                tpsWeapon.gameObject.SetActive(true);
            }
            if (fpsWeapon)
            {
                fpsWeapon.gameObject.SetActive(false);
            }

            // Muzzle effect and fire root move under fireRootTps, so remote shots and flashes come
            // from the third-person model.
            if (muzzlePtc)
            {
                JMethod.AttachTo(muzzlePtc.gameObject,
                fireRootTps,Vector3.zero,Vector3.zero,Vector3.one);
            }
            if (fireRoot)
            {
                JMethod.AttachTo(fireRoot.gameObject,
                fireRootTps,Vector3.zero,Vector3.zero,Vector3.one);
            }
        }
    }
    /// <summary>
    /// Takes the weapon off its button: resets the button index, returns the pawn to Idle, closes
    /// the scope, hides both models and stops every coroutine.
    /// </summary>
    public override void OnClearedFromBtn(Controllable _ctrl)
    {
        ActorStatic.SetBtnIdx(s,-1);
        // The hide sound and state reset happen only when the pawn is not already Idle.
        if (human.state != Controllable.State.Idle)
        {
            human.aSource.PlayOneShot(ac_hide);
            human.SetState(Controllable.State.Idle);
        }

        if (human.isLocal)
        {
            isAimBtnOn = false;
            TryToggleScope(false);
        }

        if (fpsWeapon)
        {
            fpsWeapon.gameObject.SetActive(false);
        }
        if (tpsWeapon)
        {
            tpsWeapon.gameObject.SetActive(false);
        }
        StopAllCoroutines();
        gameObject.SetActive(false);
    }
    //-----------------------------------------------------------------
    #endregion

    #region Use
    //-----------------------------------------------------------------
    bool isUseInputTrue;
    /// <summary>
    /// Single entry for press (_isOn true) and release of button _idx, dispatched by weapon type;
    /// _to gives a target for AI shots.
    /// </summary>
    public override SlotItem Use(Controllable _ctrl, bool _isOn, Actor _to = null,int _idx=0)
    {
        // Stored before the reload check, so IEnum_reload can press Use again on its own if the
        // button is still held when reloading ends.
        isUseInputTrue = _isOn;

        // Returns null rather than this while reloading, so callers can tell the press was
        // refused.
        if (human.state == Controllable.State.Reload)//unabled to interrupt by using weapon while on reload
        {
            return null;
        }


        isOnUse = _isOn;
        if (_isOn)
        {
            switch (type)
            {
                // A new press stops a running punch and cancels the pending weight reset, then
                // takes the ready pose for button 0 or the guard for any other button.
                case Type.Hand:
                if (co_meleeAttack != null)
                {
                    StopCoroutine(co_meleeAttack);
                    co_meleeAttack=null;
                }
                LeanTween.cancel(ltId);
                if (_idx == 0)
                {
                    _ctrl.pView.RPC("Rpc_syncWeight1",PhotonTargets.All,1f);
                    _ctrl.pView.RPC("Rpc_animCrossFade",PhotonTargets.All, "punch001_ready", 0.02f,1);
                   
                }
                else
                {
                    _ctrl.pView.RPC("Rpc_syncWeight1",PhotonTargets.All,1f);
                    _ctrl.pView.RPC("Rpc_animCrossFade", PhotonTargets.All, "punch001_defense", 0.02f,1);
                    // The property, so the shield collider shows in defence.
                    isOnDefense = true;
                }
                break;
                // Single-shot group: pressing aims, and release of button 0 fires once.
                case Type.Pistol: case Type.ManualRifle: case Type.SniperRifle: case Type.GLauncher: case Type.Rpg:
                case Type.Bow: case Type.CrossBow:
                if (!canFire) return this;
                if (isOnReload) return this;
                // After starting the reload, execution still runs on into the aim checks below.
                if (_idx == 1)//reload
                {
                    TryReload();
                }
                // Button 2 toggles the held aim; turning it off returns the pawn to Idle and
                // closes the scope.
                if (_idx == 2)//A2 -> Toggle AimMode
                {
                    isAimBtnOn = !isAimBtnOn;
                    if (!isAimBtnOn)
                    {
                        human.SetState(Controllable.State.Idle);
                        if (human.isLocal) TryToggleScope(false);
                    }
                }
                

                // Pressing button 0 without the toggle aims only until release.
                if (!isAimBtnOn && _idx == 0)
                {
                    isAimByPressBtn0 = true;
                    isFireAfterBtn0Release = true;
                }
                if (isAimByPressBtn0||isAimBtnOn)
                {
                    // An empty magazine skips the aim, so the release branch goes straight to
                    // reload.
                    if(ammoInMag.v > 0)
                    {
                        canFire = true;
                        // With isZoomAtAutoShot the pawn enters Aim and the camera zooms;
                        // otherwise it stays Idle.
                        if(isZoomAtAutoShot)
                        {
                            human.SetState(Controllable.State.Aim);
                        }
                        else
                        {
                            human.SetState(Controllable.State.Idle);
                        }
                        
                        if(human.isLocal)
                        {
                            TryToggleScope(true);
                            if(isFullyAniControlled)
                            {
                                fpsAnim.CrossFade("zoomIn", 0.02f);
                            }
                            // The bow plays its aim sound and draw animation on press.
                            if (type == Type.Bow)
                            {
                                human.aSource.PlayOneShot(ac_aim);
                                fpsAnim.CrossFade("aim",0.1f,0,0);
                            }

                            if(isZoomAtAutoShot)
                            {
                                CamEffect.ins.SetFov(fovOnZoom, 10);
                            }

                        }
                    }
                }
                break;
                // Automatic rifle: button 2 toggles aim, button 0 fires while held, any other
                // button reloads.
                case Type.AutomaticRifle:
                if (!canFire) return this;
                if (isOnReload) return this;
                if (_idx == 2)//A2 -> Toggle AimMode
                {
                    isAimBtnOn = !isAimBtnOn;
                    if (!isAimBtnOn)
                    {
                        human.SetState(Controllable.State.Idle);
                        if (human.isLocal)
                        {
                            TryToggleScope(false);
                            CamEffect.ins.SetFov(fovOnIdle, 3);
                            // Accuracy is the spread radius in degrees used in Shot; aiming cuts
                            // it to a fifth, so a maximum of 5 becomes 1.
                            accuracyFactor.c = accuracyFactor.m;
                        }
                    }
                    else
                    {
                        human.SetState(Controllable.State.Aim);
                        if (human.isLocal)
                        {
                            TryToggleScope(true);
                            CamEffect.ins.SetFov(fovOnZoom, 3);
                            accuracyFactor.c = accuracyFactor.m*0.2f;
                        }
                    }
                }
                else
                {
                    // Button 0 starts the fire loop when the magazine has rounds and reloads when
                    // it is empty.
                    if (_idx == 0)
                    {
                        if (isAimBtnOn)
                        {
                            if (ammoInMag.v > 0)
                            {
                                // Without a target the loop waits for the pawn's gun idle time;
                                // with a target it fires at once.
                                if(_to==null)
                                cor_automaticFire = StartCoroutine(IEnum_automaticFire());
                                else
                                cor_automaticFire = StartCoroutine(IEnum_automaticFire(_to));
                            }
                            else
                            {
                                TryReload();
                            }
                        }
                        else
                        {
                            // Hip fire: the zoom and tighter spread last only until release, which
                            // restores them.
                            if(ammoInMag.v > 0)
                            {
                                if(isZoomAtAutoShot)
                                {
                                    if(_ctrl.isLocal)
                                    {
                                        CamEffect.ins.SetFov(fovOnZoom, 3);
                                        accuracyFactor.c = accuracyFactor.m*0.2f;
                                        TryToggleScope(true);
                                    }
                                    human.SetState(Controllable.State.Aim);
                                }
                                else
                                {
                                    human.SetState(Controllable.State.Idle);
                                }
                                // Blocks a second press from starting another loop until release
                                // sets canFire again.
                                canFire = false;
                                if(_to==null)
                                cor_automaticFire = StartCoroutine(IEnum_automaticFire());
                                else
                                cor_automaticFire = StartCoroutine(IEnum_automaticFire(_to));
                            }
                            else
                            {
                                TryReload();
                            }
                        }
                    }
                    else
                    {
                        TryReload();
                    }
                }
                break;
                // Melee and Knife presses only set the ready or guard pose on all clients; the
                // guard also raises the shield through isOnDefense.
                case Type.Melee:
                if (_idx == 0)
                {
                    _ctrl.pView.RPC("Rpc_animCrossFade", PhotonTargets.All, "melee001_ready", 0.15f, 1);
                }
                else
                {
                    _ctrl.pView.RPC("Rpc_animCrossFade", PhotonTargets.All, "melee001_defence", 0.15f,1);
                    isOnDefense = true;
                }
                break;
                // The flash pose plays only on the local animator, not through an RPC.
                case Type.Flash:
                _ctrl.anim.CrossFade("flash001_ready", 0.15f, 1);
                break;
                
                case Type.Knife:
                if (_idx == 0)
                {
                    _ctrl.pView.RPC("Rpc_animCrossFade", PhotonTargets.All, "knife001_ready", 0.15f, 1);
                }
                else
                {
                    _ctrl.pView.RPC("Rpc_animCrossFade", PhotonTargets.All, "knife001_defense", 0.15f,1);
                    isOnDefense = true;
                }
                break;
                // First-person melee types start a repeated-swing loop on button 0 with their own
                // animation and timings; release stops it.
                case Type.FpsFist:
                    human.pView.RPC("Rpc_syncWeight1",PhotonTargets.All,1f);
                    if(_idx==0)
                    {
                        human.SetState(Controllable.State.Idle);
                        co_autoMelee = StartCoroutine(IEnum_automatickMeleeAttack(
                            "punch001_fire",0.25f,0.15f,0.1f));
                    }
                break;
                case Type.FpsMelee:
                if (_idx == 0)
                {
                    human.SetState(Controllable.State.Idle);
                    co_autoMelee = StartCoroutine(IEnum_automatickMeleeAttack(
                        "melee001_fire",0.3f,0.2f,0.2f));
                }
                break;
                case Type.FpsKnife:  
                if (!canFire) return this;
                if (isOnReload) return this;
                if (_idx == 0)
                {
                    human.SetState(Controllable.State.Idle);
                    co_autoMelee = StartCoroutine(IEnum_automatickMeleeAttack(
                        "knife001_fire",0.25f,0.15f,0.1f));
                }
                break;
                // Grenade press only plays the wind-up; the throw itself happens on release.
                case Type.Grenade:
                if (!canFire) return this;
                if (isOnReload) return this;
                if (fpsWeapon)
                {
                    recoilT = 0;
                    fpsAnim.CrossFade("Fire", 0.02f, 0);
                }
                else
                {
                    _ctrl.anim.CrossFade("throw001_ready", 0.1f, 1);
                }
                break;
                // Ground-install press plays the first-person Fire animation only.
                case Type.GroundInstall:
                fpsAnim.CrossFade("Fire",0.02f, 0);
                break;
            }
        }
        else
        {
            switch (type)
            {
                case Type.Hand:
                // A running swing blocks a new release, so punches cannot overlap;
                // IEnum_meleeAttack clears co_meleeAttack when it ends.
                if (co_meleeAttack != null) return this;
                // Button 0 starts one swing (radius 0.2, reach 1.3) and drops the arm weight after
                // 0.3 seconds; other buttons lower the guard.
                if (_idx == 0)
                {
                    _ctrl.pView.RPC("Rpc_animCrossFade", PhotonTargets.All, "punch001_fire", 0.15f, 1);
                    co_meleeAttack = StartCoroutine(IEnum_meleeAttack(0.2f, 1.3f, 0.2f, 0.3f, 0.2f));
                    ltId= LeanTween.delayedCall(gameObject, 0.3f, () =>
                    {
                        _ctrl.pView.RPC("Rpc_syncWeight1",PhotonTargets.All,0f);
                    }).uniqueId;
                }
                else
                {
                    _ctrl.pView.RPC("Rpc_animCrossFade", PhotonTargets.All, "punch001_idle", 0.15f, 1);
                    _ctrl.pView.RPC("Rpc_syncWeight1", PhotonTargets.All, 0f);
                    isOnDefense = false;
                }
                break;
                case Type.Pistol: case Type.ManualRifle: case Type.SniperRifle: case Type.GLauncher: case Type.Rpg:
                case Type.Bow: case Type.CrossBow:
                if (!canFire) return this;
                if (isOnReload) return this;
                // Only a release of button 0 fires, and only after a press of button 0 has set
                // isFireAfterBtn0Release.
                if (_idx == 0 && isFireAfterBtn0Release)
                {
                    if(ammoInMag.v > 0)
                    {
                        // Shot removes one round, so the empty check below sees the new count.
                        Shot(_to);
                        if(ammoToHide)
                        {
                            ammoToHide.SetActive(false);
                        }
                        // A hold-to-aim shot leaves aim right away; toggled aim stays on.
                        if(!isAimBtnOn)
                        {
                            human.SetState(Controllable.State.Idle);
                            isAimByPressBtn0 = false;
                            if (human.isLocal) TryToggleScope(false);
                        }
                        if(human.isLocal)
                        CrossHair.ins.Shot(100);
                        //reload when ammo=0
                        if(ammoInMag.v <= 0)
                        {
                            TryReload();
                        }
                    }
                    else
                    {
                        TryReload();
                    }
                }
                break;
                // Releasing button 0 stops the fire loop; hip fire also restores field of view,
                // spread and scope and returns to Sprint or Idle.
                case Type.AutomaticRifle:
                if (_idx == 0)
                {
                    if (isAimBtnOn)
                    {
                        if (cor_automaticFire != null)
                            StopCoroutine(cor_automaticFire);
                    }
                    else
                    {
                        canFire = true;
                        if (_ctrl.isLocal)
                        {
                            if(isZoomAtAutoShot)
                            {
                                CamEffect.ins.SetFov(fovOnIdle, 3);
                                accuracyFactor.c = accuracyFactor.m;
                                TryToggleScope(false);
                            }
                            if (human.control.isOnSprint)
                            {
                                human.SetState(Controllable.State.Sprint);
                            }
                            else
                            {
                                human.SetState(Controllable.State.Idle);
                            }
                        }
                        if (cor_automaticFire != null)
                            StopCoroutine(cor_automaticFire);
                    }
                }
                break;
                case Type.Melee:
                if (_idx == 0)
                {
                    _ctrl.pView.RPC("Rpc_animCrossFade", PhotonTargets.All, "melee001_fire", 0.15f,1);
                }
                else
                {
                    _ctrl.pView.RPC("Rpc_animCrossFade",PhotonTargets.All, "melee001_idle", 0.15f,1);
                    isOnDefense = false;
                }
                break;
                case Type.Flash:
                _ctrl.anim.CrossFade("flash001_fire",0.03f,1);
                break;
                case Type.Knife:
                if (_idx == 0)
                {
                    _ctrl.pView.RPC("Rpc_animCrossFade", PhotonTargets.All, "knife001_fire", 0.15f,1);
                    co_meleeAttack = StartCoroutine(IEnum_meleeAttack(0.2f, 1.5f, 0.2f, 0.3f, 0.2f));
                }
                else
                {
                    _ctrl.pView.RPC("Rpc_animCrossFade", PhotonTargets.All, "knife001_idle", 0.15f,1);
                    isOnDefense = false;
                }
                break;
                // A throw runs only when the throw cooldown has ended and no reload is running.
                case Type.Grenade:
                if (!canFire) return this;
                if (isOnReload) return this;
                StartCoroutine(IEnum_throw());
                break;
                // Stopping the loop leaves a swing that has already started running to its end,
                // since IEnum_meleeAttack runs as a coroutine of its own.
                case Type.FpsFist:
                    StopCoroutine(co_autoMelee);
                    human.pView.RPC("Rpc_syncWeight1",PhotonTargets.All,0f);
                    break;
                case Type.FpsMelee:
                case Type.FpsKnife:
                    StopCoroutine(co_autoMelee);
                break;
                // FpsThrow releases with a 0.25-second delay before the projectile leaves.
                case Type.FpsThrow:
                if (!canFire) return this;
                fpsAnim.CrossFade("fire",0.1f,0,0);
                StartCoroutine(IEnum_throw(0.25f));
                break;
            }
        }
        return this;
    }
    #endregion
    /// <summary>
    /// Aborts use without firing: stops fire or swing loops for the types that have one, then
    /// clears both aim flags and closes the scope.
    /// </summary>
    public override void CancleUse()
    {
        switch (type)
        {
            case Thing.Type.Bow:
                fpsAnim.CrossFade("idle", 0.1f);
                break;
            case Thing.Type.AutomaticRifle:
                canFire = true;
                if (cor_automaticFire != null)
                    StopCoroutine(cor_automaticFire);
            break;
            case Type.FpsFist:case Type.FpsMelee: case Type.FpsKnife:
                if(co_autoMelee!=null)
                StopCoroutine(co_autoMelee);
            break;
            case Thing.Type.ManualRifle:
                break;
        }
        human.isOnAim = false;
        isAimBtnOn=false;
        isAimByPressBtn0=false;
        if (human.isLocal)
        {
            TryToggleScope(false);
        }
    }
    #region coroutines
    //-----------------------------------------------------------------
    IEnumerator IEnum_autoFire()//for turret
    {
        // Turret mode polls every 0.1 seconds with a ray along the camera, starting one unit in
        // front of it and reaching 100 units, using layer mask 768. A hit whose tag differs from
        // the owner's presses Use once; a same-tag hit or no hit releases it once. isAutoAimOnFire
        // makes this edge-triggered, so Use is not called on every poll.
        bool isAutoAimOnFire = false;
        while (true)
        {
            //autofire
            Ray ray = new Ray(curCamTr.position + curCamTr.forward * 1, curCamTr.forward);
            if (Physics.Raycast(ray, out hit, 100, 768))
            {
                if (hit.transform.tag != human.tr.tag)
                {
                    if (isAutoAimOnFire == false)
                    {
                        Use(human, true);
                        isAutoAimOnFire = true;
                    }
                }
                else
                {
                    if (isAutoAimOnFire)
                    {
                        Use(human, false);
                        isAutoAimOnFire = false;
                    }
                }
            }
            else
            {
                if (isAutoAimOnFire)
                {
                    Use(human, false);
                    isAutoAimOnFire = false;
                }
            }
            yield return new WaitForSeconds(0.1f);
        }
    }
    /// <summary>
    /// Repeats swings until stopped: each kicks recoil, plays fire about 60% of the time and fire2
    /// otherwise, sends the third-person animation and waits for the swing coroutine to end before
    /// the next swing.
    /// </summary>
    IEnumerator IEnum_automatickMeleeAttack(string _tpsAni,float _delayBefore=0.2f, float _rayDuration=0.3f, float _delayAfter=0.2f)
    {
        while (true)
        {
            recoilT = 0;
            if (UnityEngine.Random.Range(0f, 1f) > 0.4f)
            {
                fpsAnim.CrossFade("fire", 0.1f,0,0);
            }
            else
            {
                fpsAnim.CrossFade("fire2", 0.1f,0,0);
            }
            human.pView.RPC("Rpc_animCrossFade", PhotonTargets.All, _tpsAni, 0.05f,1,0f);
            
            // Reach comes from atkRange, while the sphere radius is fixed at 0.2.
            co_meleeAttack = StartCoroutine(IEnum_meleeAttack(0.2f,atkRange.c,_delayBefore,_rayDuration,_delayAfter));
            yield return co_meleeAttack;      
        }
    }
    /// <summary>
    /// One swing: plays its sound and rolls a critical, waits _delayBefore, then sweeps a sphere
    /// cast forward every physics step for _rayDuration seconds, until the first valid hit. It
    /// clears co_meleeAttack only after _delayAfter.
    /// </summary>
    IEnumerator IEnum_meleeAttack(float _rayRadius,float _rayDist, float _delayBefore = 0.2f, float _rayDuration = 0.3f, float _delayAfter = 0.2f)
    {
        human.aSource.PlayOneShot(ac_fire);
        // Each swing rolls its critical as a shot does.
        critcalRateVal = UnityEngine.Random.Range(0f, 1f) < crtChance.c ? crtRate.c : 1;
        yield return new WaitForSeconds(_delayBefore);
        // Roughly 40% of swings make the body shout.
        if (UnityEngine.Random.Range(0f, 1f) < 0.4f)
        {
            human.bodyHuman.Shout(1f);
        }
        float t = _rayDuration;
        Vector3 pos;
        Vector3 dir;
        while (t > 0)
        {
            // Counting down by fixedDeltaTime matches the WaitForFixedUpdate below: 0.3 seconds at
            // a 0.02 step gives 15 casts.
            t -= Time.fixedDeltaTime;
            pos = human.fpsBody.position + Vector3.up * 0.5f;
            dir = human.fpsBody.forward;
            Debug.DrawRay(pos, dir * _rayDist, Color.red, _rayDuration);
            // SphereCastAll returns hits in no set order, so which of several targets is struck
            // first is not sorted by distance.
            RaycastHit[] hits = Physics.SphereCastAll(pos, _rayRadius, dir, _rayDist, 256);
            bool isHit = false;
            foreach (RaycastHit hit in hits)
            {
                var g = hit.transform.gameObject;
                // A layer-0 hit spawns an impact effect and stops this step's scan, but the sweep
                // goes on in the next step.
                if (g.layer == 0)
                {
                    if (p_hit)
                    {
                        PoolManager.ins.GetObjectFromPool(p_hit, hit.point,
                        Quaternion.FromToRotation(p_hit.forward, hit.normal));
                    }
                    break;
                }
                if (g != human.gameObject)
                {
                    // Hits objects that are not the owner and carry a different tag than the
                    // owner, or carry the tag "H".
                    if (!g.CompareTag(human.tag) || g.CompareTag("H"))
                    {
                        if (p_hit)
                        {
                            PoolManager.ins.GetObjectFromPool(p_hit, hit.point,
                            Quaternion.FromToRotation(p_hit.forward, hit.normal));
                        }

                        // The attacker's position in the target's local space having z below -0.2
                        // puts the attacker more than 0.2 behind the target. Damage, knockback,
                        // critical multiplier and offense points then grow by half: power 20
                        // becomes 30, a critical of 2 becomes 3.
                        if (hit.transform.InverseTransformPoint(human.tr.position).z < -0.2f)//가드-> 백어택
                        {
                            DmgInfo _d = new DmgInfo
                            {
                                dmg = power.c * 1.5f,
                                from = human,
                                force = human.tr.forward * knockBack.c * 1.5f,
                                crtRate = critcalRateVal * 1.5f,
                                offensePoint = offensePoint * 1.5f
                            };
                            g.SendMessage("OnHit", _d, SendMessageOptions.DontRequireReceiver);
                        }
                        else
                        {
                            DmgInfo _d = new DmgInfo
                            {
                                dmg = power.c,
                                from = human,
                                force = human.tr.forward * knockBack.c,
                                crtRate = critcalRateVal,
                                offensePoint = offensePoint
                            };
                            g.SendMessage("OnHit", _d, SendMessageOptions.DontRequireReceiver);
                        }
                        // One hit ends the whole sweep, so a swing damages one object at most.
                        isHit = true;
                        break;
                    }
                }
            }
            if (isHit) break;
            yield return new WaitForFixedUpdate();
        }
        yield return new WaitForSeconds(_delayAfter);
        // Clearing here lets the Hand release branch accept the next punch.
        co_meleeAttack = null;
    }
    /// <summary>
    /// Throws one item: blocks firing, plays the throw on all clients, waits, uses up one item and
    /// sends the spawn RPC, then ends the cooldown after a second.
    /// </summary>
    IEnumerator IEnum_throw(float _delayBefore = 0.25f)
    {
        canFire = false;
        human.pView.RPC("Rpc_animCrossFade", PhotonTargets.All, "throw001_fire", 0.02f,1);
        yield return new WaitForSeconds(_delayBefore);
        s.q--;
        // The projectile starts 1.3 up and 0.5 forward in the owner's space. The pitch is the look
        // angle minus 35, so with lookAngX 10 the Euler x is -25, which tilts it upward.
        pView.RPC("Rpc_shotOneBullet", PhotonTargets.All,
        human.tr.position + human.tr.rotation * new Vector3(0f, 1.3f, 0.5f),
        human.tr.rotation * Quaternion.Euler(-35 + human.lookAngX, 0, 0), shotSpeed.c);
        // The last item clears its slot and shortcut, removes its save entry, equips the first
        // WeaponA entry with slot below 1000, and destroys this weapon.
        if (s.q <= 0)
        {
            slot.si = null;
            shortCutBtn.Init(slot);
            human.s.thingSs.Remove(s);
            SlotItemS tmpS = human.s.thingSs.Find(x => x.slot < 1000 && x.p.slotType == Slot.Type.WeaponA);
            human.UseSlotItem(tmpS);
            Destroy(gameObject);
        }
        yield return new WaitForSeconds(1f);
        canFire = true;
    }
    /// <summary>
    /// Runs on every client from the single-shot RPC: takes a pooled shot, sets the knockback along
    /// its forward and starts it with d.
    /// </summary>
    public void OnRpc_shotOneBullet(Vector3 _pos, Quaternion _rot, float _shotSpeed)
    {
        shot = PoolManager.ins.GetShot(p_shot, _pos, _rot);
        d.force= shot.tr.forward*knockBack.c;
        shot.Init(d);
        if (muzzlePtc)
        {
            muzzlePtc.Play();
        }

        aSource_shot.PlayOneShot(ac_fire);
    }
    /// <summary>
    /// Spawns _shotCnt pooled shots, each turned by a random angle of up to _randAngOffset degrees
    /// per axis; d.force is not updated here, so these shots carry the last force written.
    /// </summary>
    public void OnRpc_shotMutipleBullets(Vector3 _pos, Quaternion _rot, int _shotCnt, float _randAngOffset, float _shotSpeed)
    {
        for (int i = 0; i < _shotCnt; i++)
        {
            shot = PoolManager.ins.GetShot(p_shot, _pos, _rot * Quaternion.Euler(UnityEngine.Random.insideUnitSphere * _randAngOffset));
            shot.Init(d);
        }
        muzzlePtc.Play();
        aSource_shot.PlayOneShot(ac_fire);
    }

    IEnumerator IEnum_automaticFire()
    {
        while(human.t_forGun<0.2f)//need idle time after last fired.
        {
            yield return null;
        }
        // Fires every atkInterval seconds until the magazine is empty, then starts a reload and
        // ends: with a 0.1 interval and 30 rounds, about three seconds of fire.
        while (true)
        {
            if (ammoInMag.v <= 0)
            {
                TryReload();
                break;
            }
            Shot(null);
            yield return new WaitForSeconds(atkInterval.c);
        }
    }
    /// <summary>
    /// Targeted loop for AI use; it starts without the idle wait.
    /// </summary>
    IEnumerator IEnum_automaticFire(Actor _to)
    {
        while (true)
        {
            if (ammoInMag.v <= 0)
            {
                TryReload();
                break;
            }
            Shot(_to);
            yield return new WaitForSeconds(atkInterval.c);
        }
    }
    IEnumerator IEnum_reload()
    {
        // The Reload state makes Use refuse presses until the Idle state is set at the end.
        human.SetState(Controllable.State.Reload);
        human.isOnAim =false;
        // With no ammo stack, or an empty one, only a toast shows; an empty stack is also removed
        // from the save list and dropped.
        if (ammoS == null)
        {
            if (human.isLocal)
            {
                Jui.ins.ShowToast(Jui.Type.Error, JLang.Get("No Ammo","탄약이 없습니다."), 2f, autoDisableButtonDuration: true);
            }
        }
        else if (ammoS.q <= 0)
        {
            if (human.isLocal)
            {
                Jui.ins.ShowToast(Jui.Type.Error, JLang.Get("No Ammo","탄약이 없습니다."), 2f, autoDisableButtonDuration : true);
            }
            if(ammoToHide)
            {
                ammoToHide.SetActive(false);
            }
            human.s.thingSs.Remove(ammoS);
            ammoS = null;
        }
        else
        {
            // Raised before the first yield, so Use sees the reload from the moment it starts.
            canFire = false;
            isOnReload = true;
            // Stops the fire loop Use started from an IEnumerator.
            if (cor_automaticFire != null) StopCoroutine(cor_automaticFire);

            if (human.isLocal)
            {
                isAimBtnOn = false;
                TryToggleScope(false);
            }

            if (valutActionInfo.isVaultAction)
            {
                if (human.isLocal)
                {
                    // Round by round: capacity 6, magazine 2 and stack 10 load 4 rounds. After 0.8
                    // seconds each round takes 0.5, then 0.4 and 0.7 more, 3.9 seconds in all, and
                    // each round moves on its own, so a stopped reload keeps the rounds already
                    // loaded.
                    int reloadingAmmoCnt = (int)Mathf.Min(ammoS.q, magCapa.c - ammoInMag.v);
                    fpsAnim.CrossFade("reload", 0.02f);
                    if (ammoToHide)
                    {
                        ammoToHide.SetActive(true);
                    }
                    yield return new WaitForSeconds(0.8f);
                    while (reloadingAmmoCnt > 0)
                    {
                        fpsAnim.CrossFade("reloadOnce", 0.1f,0,0);
                        human.aSource.PlayOneShot(valutActionInfo.aClip_reloadOnce);
                        yield return new WaitForSeconds(0.5f);
                        reloadingAmmoCnt--;
                        ammoS.q--;
                        ammoInMag.v++;
                    }
                    yield return new WaitForSeconds(0.4f);
                    fpsAnim.CrossFade("reloadLast", 0.02f);
                    human.aSource.PlayOneShot(valutActionInfo.aClip_reloadLast);

                    yield return new WaitForSeconds(0.7f);
                    isOnReload = false;
                    canFire = true;
                }
                else
                {
                    // Remote pawns skip the animation and load everything after a fixed 1.5
                    // seconds.
                    yield return new WaitForSeconds(1.5f);
                    float reloadingAmmoCnt = Mathf.Min(ammoS.q, magCapa.c - ammoInMag.v);
                    ammoInMag.v += reloadingAmmoCnt;
                    ammoS.q -= (int)reloadingAmmoCnt;
                    isOnReload = false;
                    canFire = true;
                }
            }
            else//normal reload
            {
                if (human.isLocal)
                {
                    fpsAnim.CrossFade("reload", 0.02f);
                    // reloadReduceRate speeds the animator up: a rate of 0.2 plays at 1.25 times
                    // speed, and a rate of 1 would divide by zero.
                    fpsAnim.speed = 1/(1 - reloadReduceRate.c);
                    human.aSource.PlayOneShot(ac_reload);
                    if (ammoToHide)
                    {
                        yield return new WaitForSeconds(ammoToHideDurationOnReload);
                        ammoToHide.SetActive(true);
                    }
                    // The 0.05-second wait outlasts the 0.02-second crossfade, so the poll below
                    // sees the reload state rather than the state before it and does not end at
                    // once.
                    yield return new WaitForSeconds(0.05f);
                    while (fpsAnim.GetCurrentAnimatorStateInfo(0).IsName("reload") == true)
                    {
                        yield return new WaitForSeconds(0.1f);
                    }
                    // The rounds the magazine can take, capped by what the stack holds: stack 30,
                    // capacity 12, magazine 4 gives 8; stack 5, magazine 10 of 30 gives 5.
                    float reloadingAmmoCnt = Mathf.Min(ammoS.q, magCapa.c - ammoInMag.v);
                    ammoInMag.v += reloadingAmmoCnt;
                    ammoS.q -= (int)reloadingAmmoCnt;
                    fpsAnim.speed = 1; // back from the reload speed
                    isOnReload = false;
                    canFire = true;
                }
                else
                {
                    yield return new WaitForSeconds(1.5f);
                    float reloadingAmmoCnt = Mathf.Min(ammoS.q, magCapa.c - ammoInMag.v); // as above
                    ammoInMag.v += reloadingAmmoCnt;
                    ammoS.q -= (int)reloadingAmmoCnt;
                    isOnReload = false;
                    canFire = true;
                }
            }
        }
        // Every path ends in Idle, and a button still held presses Use again, so holding fire
        // resumes after the reload.
        human.SetState(Controllable.State.Idle);
        if(isUseInputTrue)
        {
            Use(human,true);
        }
    }
    //-----------------------------------------------------------------
    #endregion

    #region Tools
    //-----------------------------------------------------------------
    void TryToggleScope(bool _isOn)
    {
        // Scope-less weapons ignore the call; scoped ones switch the overlay and hide the listed
        // renderers while it is on.
        if(hasScope)
        {
            CrossHair.ins.ToggleScope(_isOn);
            for (int i = 0; i < renders_onScopeDisable.Length; i++)
            {
                renders_onScopeDisable[i].enabled = !_isOn;
            }
        }
    }
    void TryReload()
    {
        // Reloads only with rounds in the stack and room in the magazine; otherwise a toast
        // explains why.
        if (ammoS == null || ammoS.q <= 0)
        {
            if (human.isLocal)
            {
                Jui.ins.ShowToast(Jui.Type.Error, JLang.Get("No ammo","탄약이 없습니다."), 2f, autoDisableButtonDuration: true);
            }
        }
        else if (ammoInMag.v >= magCapa.c)
        {
            if (human.isLocal)
            {
                Jui.ins.ShowToast(Jui.Type.Notice, JLang.Get("Mag is full","탄창이 가득 찼습니다."), 2f, autoDisableButtonDuration: true);
            }
        }
        else
        {
            StartCoroutine("IEnum_reload");
        }
    }
    void Shot(Actor _to)
    {
        // Animation, camera shake, shell and crosshair kick happen only for the local owner.
        if (human.isLocal)
        {
            if(fpsAnim)
            {
                fpsAnim.CrossFade("fire", 0.01f,0,0);
            }
            CamEffect.ins.DoHitShake(camShakeFactor * 0.02f, camShakeFactor * 5, 0.4f, 0.03f, 18);

            // shell
            if (shellInfo.shellTr)
            {
                // Tilts the ejection root by up to 20 degrees either way from its saved rotation,
                // so shells scatter.
                shellInfo.shellRoot.localRotation = shellInfo.initShellRootRot * Quaternion.Euler(UnityEngine.Random.Range(-20f,20f),0,0);
                var shellObj = PoolManager.ins.GetObjectFromPool(shellInfo.shellTr, shellInfo.shellRoot.position, shellInfo.shellRoot.rotation * Quaternion.Euler(0, -90, 0));
                // Parenting to the pawn's body keeps ejected shells moving with it.
                shellObj.SetParent(human.body.tr);
                shellObj.SendMessage("Init", shellInfo.shellRoot.forward* shellInfo.shellPower);
                // The shell sound follows 0.8 to 1.2 seconds later; the call is bound to this
                // object, so OnDestroy cancels it.
                LeanTween.delayedCall(gameObject, UnityEngine.Random.Range(0.8f,1.2f), () =>
                {
                    if (human.aSource)
                    {
                        human.aSource.PlayOneShot(GameSoundManager.ins.GetRandomAClip_shell());
                    }
                });
            }
            CrossHair.ins.Shot(60);
        }
        // Every shot takes one round here, whichever RPC is sent.
        ammoInMag.v--;

        recoilT = 0;

        // Rolls the critical per shot; a miss resets crtRate to 1, so no earlier critical carries
        // over through the shared d.
        if (UnityEngine.Random.Range(0f, 1f) < crtChance.c)
        {
            d.crtRate = crtRate.c;
        }
        else
        {
            d.crtRate = 1;
        }
        
        if (forceShotTowardFireRoot==true)
        {
            shotRot = fireRoot.rotation;
        }
        else
        {
            if(_to)
            {
                // A target is aimed at its centre with up to 5 degrees of random jitter per axis.
                shotRot = Quaternion.LookRotation(_to.tr.position+_to.centerOffset - fireRoot.position) * Quaternion.Euler(UnityEngine.Random.insideUnitSphere * 5f);
            }
            else
            {
                // Aiming at a point 100 units along the camera makes the shot from the muzzle meet
                // the crosshair line at that distance; it needs curCamTr, which only a pawn with
                // control has.
                shotRot = Quaternion.LookRotation(curCamTr.position + curCamTr.forward * 100 - fireRoot.position);
            }
        }

        
        // A single bullet gets accuracyFactor degrees of jitter; the multi-bullet call sends 5
        // shots with 5 degrees of spread and no accuracy jitter.
        if (bulletsPerShot <= 1)
        {
            pView.RPC("Rpc_shotOneBullet", PhotonTargets.All,
            fireRoot.position, shotRot * Quaternion.Euler(UnityEngine.Random.insideUnitSphere * accuracyFactor.c), shotSpeed.c);
        }
        else
        {
            pView.RPC("Rpc_shotMutipleBullets", PhotonTargets.All,
            fireRoot.position, shotRot, 5, 5f,shotSpeed.c);
        }
    }
    //-----------------------------------------------------------------
    #endregion
}
