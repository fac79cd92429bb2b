/*
 * Drives the local player's on-screen controls and HUD for a Controllable. Init binds the
 * controllable, picks touch input on Android and keyboard-and-mouse elsewhere, and starts the
 * chosen camera. Each frame, Update polls curInput and feeds its move and look vectors to both the
 * controllable and the camera, or zero vectors while isUpdateLocalInput is off. HP and stamina
 * bars refresh only every uiUpdateInterval seconds. An optional coroutine sphere-casts from the
 * camera to find an Interactable and shows the interact button, while damage and buff flashes run
 * as replaceable coroutines and the button callbacks forward to the controllable.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using Sirenix.OdinInspector;

public class UiControl : SerializedMonoBehaviour
{
    /// <summary>
    /// Set in both Awake and Init, so the most recently initialised instance wins; Update reads
    /// isUpdateLocalInput through this field rather than through this.
    /// </summary>
    public static UiControl ins;

    public R r;

    /// <summary>
    /// When true, enabling or Init starts the interactable scan and disabling stops it.
    /// </summary>
    [SerializeField] protected bool checkInteractable;

    [SerializeField] public JInput sensor;
    [SerializeField] public JInput touch;
    [SerializeField] public JInput keyboardAndMouse;

    /// <summary>
    /// Target found by the most recent scan, or null; OnClick_interact acts on it.
    /// </summary>
    [HideInInspector] public Interactable interactable;
    [HideInInspector] public Thing holdingPickup;
    [HideInInspector] public Cam curCam;
    /// <summary>
    /// Chosen by platform in Init; Update polls it every frame.
    /// </summary>
    [HideInInspector] public JInput curInput;

    [HideInInspector] public bool isOnSprint;


    /// <summary>
    /// Set by Init; OnEnable and OnDisable return early while it is null, so nothing starts before
    /// Init.
    /// </summary>
    protected Controllable ctrl;
    protected SlotItem si;

    /// <summary>
    /// Handles of running flash coroutines, kept so a new effect stops the previous one instead of
    /// stacking.
    /// </summary>
    protected Coroutine routine_dmg;
    protected Coroutine routine_buff;

    /// <summary>
    /// Currently highlighted target; comparing it with interactable means Toggle is called only
    /// when the target changes.
    /// </summary>
    protected Interactable lastInteractable;

    protected RaycastHit hit;

    protected StatS hp;
    protected StatS stamina;

    /// <summary>
    /// Seconds accumulated since the last bar refresh.
    /// </summary>
    protected float t;

    [SerializeField]
    protected float uiUpdateInterval = 0.3f;

    /// <summary>
    /// When false, Update still ticks the controllable and camera, but with zero move and look.
    /// </summary>
    [HideInInspector]
    public bool isUpdateLocalInput = true;

    [System.Serializable]
    public class R
    {
        public GameObject pn_ctrl;
        public GameObject pn_shortcut;
        public GameObject pn_uiMark;

        public Image img_hpBar;
        public Image img_staminaBar;
        public CanvasRenderer cr_dmg;
        public CanvasRenderer cr_buff;
        public Image[] attackBtnImgs;
        public Image img_hand;
        public Text txt_speed;
        public GameObject btn_interact;
        public GameObject btn_aim;

        public Transform tr_JoysticOuter;
        public Transform tr_JoysticInner;
    }

    /// <summary>
    /// Re-enabling after Init clears any leftover buff overlay and restarts the scan; the stop
    /// comes first because starting by name again would run a second loop.
    /// </summary>
    protected virtual void OnEnable()
    {
        if (ctrl == null)
        {
            return;
        }

        StopBuffEffect();

        if (checkInteractable)
        {
            StopCoroutine("IEnum_checkInteractable");
            StartCoroutine("IEnum_checkInteractable");
        }
    }

    protected virtual void OnDisable()
    {
        if (ctrl == null)
        {
            return;
        }
        if (checkInteractable)
        {
            StopCoroutine("IEnum_checkInteractable");
        }
    }

    /// <summary>
    /// With the object hidden and enabled false, Update cannot run before Init has set ctrl,
    /// curInput and curCam.
    /// </summary>
    protected virtual void Awake()
    {
        ins = this;

        gameObject.SetActive(false);
        enabled = false;

        r.btn_aim.gameObject.SetActive(false);
    }

    /// <summary>
    /// At least one camera must be passed or already set, since curCam.Init is called either way;
    /// when both are given, the third-person one wins.
    /// </summary>
    public virtual void Init(Controllable _ctrl, Cam _fpsCam = null, Cam _tpsCam = null)
    {
        gameObject.SetActive(true);
        enabled = true;

        ins = this;
        ctrl = _ctrl;
        // Back-reference so the controllable can reach its UI.
        ctrl.control = this;

        // Only Android selects touch; every other platform, including the listed Windows cases,
        // falls to keyboard and mouse, and sensor is never chosen here.
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                curInput = touch;
                break;

            case RuntimePlatform.WindowsEditor:
            case RuntimePlatform.WindowsPlayer:
            default:
                curInput = keyboardAndMouse;
                break;
        }

        if (_tpsCam != null)
        {
            curCam = _tpsCam;
        }
        else if (_fpsCam != null)
        {
            curCam = _fpsCam;
        }

        // Input is initialised first because the camera is handed curInput.
        curInput.Init(this);
        curCam.Init(_ctrl, curInput);

        if (checkInteractable)
        {
            StopCoroutine("IEnum_checkInteractable");
            StartCoroutine("IEnum_checkInteractable");
        }
    }

    /// <summary>
    /// Must run before the first UpdateUI, which divides hp.c by hp.m with no null check; stamina
    /// may stay null, which UpdateUI tolerates.
    /// </summary>
    public virtual void OnAfterCtrlSSetted()
    {
        hp = ctrl.hp;
        stamina = ctrl.stamina;
    }

    /// <summary>
    /// OnLocalCtrlSpawn and OnLocalCtrlDead show or hide the control, shortcut and mark panels
    /// together.
    /// </summary>
    public void OnLocalCtrlSpawn()
    {
        r.pn_ctrl.gameObject.SetActive(true);
        r.pn_shortcut.gameObject.SetActive(true);
        r.pn_uiMark.SetActive(true);
    }

    public void OnLocalCtrlDead()
    {
        r.pn_ctrl.gameObject.SetActive(false);
        r.pn_shortcut.gameObject.SetActive(false);
        r.pn_uiMark.SetActive(false);
    }

    /// <summary>
    /// Disabling the component also stops Update, so input and camera updates pause while the
    /// panels are hidden; pn_uiMark is left unchanged.
    /// </summary>
    public virtual void Toggle(bool _isOn)
    {
        enabled = _isOn;

        r.pn_ctrl.SetActive(_isOn);
        r.pn_shortcut.SetActive(_isOn);
    }

    protected virtual void Update()
    {
        float delT = Time.deltaTime;

        t += delT;
        // With the default 0.3 s interval at 60 fps, t passes 0.3 after about 19 frames and is
        // then reset to zero, so any overshoot is dropped.
        if (t > uiUpdateInterval)
        {
            t = 0;
            UpdateUI(uiUpdateInterval);
        }

        // Polled every frame, independent of the bar throttle, before its values are applied
        // below.
        curInput.UpdateInput(delT);

        if (ins.isUpdateLocalInput)
        {
            ctrl.ApplyInput(curInput.move, curInput.look, delT);
            curCam.UpdateCam(false, curInput.move, curInput.look, delT);
        }
        else
        {
            ctrl.ApplyInput(Vector2.zero, Vector2.zero, delT);
            curCam.UpdateCam(false, Vector2.zero, Vector2.zero, delT);
        }
    }

    protected virtual void UpdateUI(float _delT)
    {
        // Fill is the current-to-max ratio; for example, 45 of 100 gives 0.45.
        r.img_hpBar.fillAmount = hp.c / hp.m;

        if (stamina != null)
        {
            r.img_staminaBar.fillAmount = stamina.c / stamina.m;
        }
    }

    /// <summary>
    /// Scans every 0.3 s with a 0.1-radius sphere cast up to 2 units along the camera's forward;
    /// the mask 1 &lt;&lt; 20 limits hits to layer 20. camTr is captured once, so switching curCam
    /// needs the coroutine restarted.
    /// </summary>
    protected virtual IEnumerator IEnum_checkInteractable()
    {
        var camTr = curCam.camTr;
        for (; ; )
        {
            // While holdingPickup is set, scanning is skipped and the current highlight stays as
            // it was.
            if (holdingPickup)
            {
                print("installable이 있다...");
            }
            else
            {
                if (Physics.SphereCast(camTr.position, 0.1f, camTr.forward, out hit, 2, 1 << 20))
                {
                    interactable = hit.collider.GetComponent<Interactable>();
                }
                else
                {
                    interactable = null;
                }

                if (interactable)
                {
                    // The new target is highlighted before the old one is turned off, then
                    // remembered.
                    if (lastInteractable != interactable)
                    {
                        r.btn_interact.SetActive(true);

                        interactable.Toggle(true);

                        if (lastInteractable != null)
                        {
                            lastInteractable.Toggle(false);
                        }

                        lastInteractable = interactable;
                    }
                }
                else
                {
                    // Losing the target unhighlights the last one and hides the button.
                    if (lastInteractable != null)
                    {
                        lastInteractable.Toggle(false);
                        lastInteractable = null;
                    }

                    if (r.btn_interact.activeSelf)
                    {
                        r.btn_interact.SetActive(false);
                    }
                }
            }

            yield return new WaitForSeconds(0.3f);
        }
    }

    /// <summary>
    /// Redraws the HP bar at once instead of waiting for UpdateUI, then restarts the flash so
    /// repeated hits begin again at full alpha.
    /// </summary>
    public virtual void ApplyDmgEffect()
    {
        if (r.img_hpBar)
        {
            r.img_hpBar.fillAmount = ctrl.hp.c / ctrl.hp.m;
        }

        if (routine_dmg != null)
        {
            StopCoroutine(routine_dmg);
        }

        routine_dmg = StartCoroutine("IEnum_applyDmgEffect");
    }

    /// <summary>
    /// Alpha falls from 1 at 2.5 per second, so the flash lasts about 0.4 s.
    /// </summary>
    protected virtual IEnumerator IEnum_applyDmgEffect()
    {
        r.cr_dmg.gameObject.SetActive(true);

        float t = 1;
        while (t > 0)
        {
            t -= Time.deltaTime * 2.5f;
            r.cr_dmg.SetAlpha(t);
            yield return null;
        }

        r.cr_dmg.gameObject.SetActive(false);
    }

    #region BUFF
    /// <summary>
    /// Replaces any running buff flash; on an inactive object, no coroutine is started.
    /// </summary>
    public virtual void ApplyBuffEffect(Color _color, float _duration = 1)
    {
        StopBuffEffect();

        if (gameObject.activeSelf)
        {
            routine_buff = StartCoroutine(IEnum_applyBuffEffect(_color, _duration));
        }
    }

    /// <summary>
    /// The overlay is hidden here only when a tracked coroutine is stopped; one that finished on
    /// its own has already hidden it.
    /// </summary>
    public virtual void StopBuffEffect()
    {
        if (routine_buff != null)
        {
            StopCoroutine(routine_buff);
            routine_buff = null;

            r.cr_buff.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// t goes from 0 to 1 over _duration seconds; for example, a duration of 2 gives durationI 0.5.
    /// Alpha is the zoohz curve at t scaled by the colour's alpha, so a 0.5-alpha colour peaks at
    /// half the curve value.
    /// </summary>
    protected virtual IEnumerator IEnum_applyBuffEffect(Color _color, float _duration)
    {
        r.cr_buff.SetColor(_color);
        r.cr_buff.gameObject.SetActive(true);

        float t = 0;
        float durationI = 1f / _duration;
        float alphaFactor = _color.a;

        while (t < 1)
        {
            t += Time.deltaTime * durationI;

            r.cr_buff.SetAlpha(ACurveManager.ins.zoohz.Evaluate(t) * alphaFactor);

            yield return null;
        }

        r.cr_buff.gameObject.SetActive(false);
    }
    #endregion

    #region BUTTON_CALLBACK
    /// <summary>
    /// The three slot-0 callbacks differ only in the trailing number passed to ToggleBtnSlotItem.
    /// </summary>
    public virtual void Toggle_btn0_0(bool _isOn)
    {
        ctrl.ToggleBtnSlotItem(0, _isOn);
    }

    public virtual void Toggle_btn0_1(bool _isOn)
    {
        ctrl.ToggleBtnSlotItem(0, _isOn, null, 1);
    }

    public virtual void Toggle_btn0_2(bool _isOn)
    {
        ctrl.ToggleBtnSlotItem(0, _isOn, null, 2);
    }

    /// <summary>
    /// Passes the locked-on actor when there is one; the returned SlotItem is kept in si.
    /// </summary>
    public virtual void Toggle_btn1_0(bool isOn)
    {
        if (LockOnMark.lockedOnActor)
        {
            si = ctrl.ToggleBtnSlotItem(1, isOn, LockOnMark.lockedOnActor);
        }
        else
        {
            si = ctrl.ToggleBtnSlotItem(1, isOn);
        }
    }

    public virtual void Toggle_accel(bool _isOn)
    {
        ctrl.ToggleAccel(_isOn);
    }

    public virtual void Toggle_decel(bool _isOn)
    {
        ctrl.ToggleDecel(_isOn);
    }

    public virtual void Toggle_boost(bool _isOn)
    {
        ctrl.ToggleBoost(_isOn);
    }

    /// <summary>
    /// isOnSprint mirrors the latest sprint button state.
    /// </summary>
    public virtual void Toggle_sprint(bool _isOn)
    {
        isOnSprint = _isOn;
        ctrl.ToggleSprint(_isOn);
    }

    public virtual void Toggle_crouch(bool _isOn)
    {
        ctrl.ToggleCrouch(_isOn);
    }

    public virtual void Toggle_brake(bool isOn)
    {
    }

    /// <summary>
    /// Fires the target for GameManager's local controllable and clears the highlight, so the next
    /// scan that still hits it shows the button again.
    /// </summary>
    public virtual void OnClick_interact()
    {
        interactable.OnInteract(GameManager.ins.localCtrl);
        lastInteractable.Toggle(false);
        lastInteractable = null;
        r.btn_interact.SetActive(false);
    }

    /// <summary>
    /// ctrl must be a Ride for the cast to succeed; Rpc_rideOut goes to all clients through the
    /// rider's PhotonView, carrying this controllable's view ID.
    /// </summary>
    public virtual void OnClick_getOut()
    {
        ((Ride)ctrl).rider.pView.RPC("Rpc_rideOut", PhotonTargets.All, ctrl.pView.viewID);
    }

    /// <summary>
    /// These callbacks forward straight to the controllable.
    /// </summary>
    public virtual void Evade()
    {
        ctrl.Evade();
    }

    public virtual void Dash()
    {
        ctrl.Dash();
    }

    public virtual void Jump()
    {
        ctrl.Jump();
    }

    public virtual void Reload()
    {
        ctrl.Reload();
    }

    public virtual void ToLastCheckPoint()
    {
        ctrl.ToLastCheckPoint();
    }
    #endregion
}
