/*
 * Shows a spectator view of another player after death. ToggleOn fills a banner with the target's
 * icon, name and record, hides the current camera and turns on a chase camera that LateUpdate
 * moves behind the target each frame. ToggleOff hides that camera and the banner. Meanwhile the
 * player can buy a buff with gold or by watching an ad; the purchase is only flagged, and
 * ToggleOff applies it to the respawned controllable.
 */
using UnityEngine;
using UnityEngine.UI;

public class FreeCam : MonoBehaviour {
    public enum Mode {
        KillerCam,
        AllyCam
    }

    public static FreeCam ins;

    [SerializeField] Image img_icon;
    [SerializeField] Text txt_name;
    [SerializeField] Text txt_record;

    public Transform camTr;
    [SerializeField] GameObject rootGo_markKiller;

    Transform target;
    [SerializeField] BuffType buffType;
    [HideInInspector] public Controllable targetCtrl;
    Controllable prevTargetCtrl;

    Camera prevCam;
    Vector3 offset;

    bool isShown;
    bool isBuffPurchased;

    void Awake() {
        ins = this;
        enabled = false;
        camTr.gameObject.SetActive(false);
    }

    public void ToggleOn(Mode _mode, Controllable _targetCtrl) {
        // Calling again for the target already shown changes nothing, while a new target replaces
        // the old one without ToggleOff.
        if (isShown && _targetCtrl == targetCtrl) return;
        // A death without a killer (a trap, a zone) leaves no one to watch.
        if (!_targetCtrl) return;

        prevTargetCtrl = targetCtrl;
        isShown = true;
        App.ins.ToggleBannerUpperCenter(true);
        img_icon.sprite = _targetCtrl.icon;
        switch(_mode) {
            case Mode.KillerCam:
                rootGo_markKiller.SetActive(true);
                txt_name.text = _targetCtrl.uiMarkCtrl.displayedName + JLang.Get(" killed you.", "가 당신을 죽였습니다.");
                break;
            case Mode.AllyCam:
                rootGo_markKiller.SetActive(false);
                txt_name.text = _targetCtrl.uiMarkCtrl.displayedName;
                break;
        }
        txt_record.text = _targetCtrl.kills + "K / " + _targetCtrl.deaths + "D, Score : " + _targetCtrl.score;
        // The current camera is read here and turned off below while camTr shows the target.
        prevCam = UiControl.ins.curCam.cam;

        targetCtrl = _targetCtrl;
        target = _targetCtrl.body.tr;
        offset = _targetCtrl.centerOffset;

        prevCam.gameObject.SetActive(false);
        camTr.gameObject.SetActive(true);

        enabled = true;
    }

    public void ToggleOff(Controllable _ctrlToBeRespawned) {
        if (!isShown) return;

        isShown = false;
        App.ins.ToggleBannerUpperCenter(false);
        camTr.gameObject.SetActive(false);
        enabled = false;

        // The buff is applied only when purchased, just after respawn, on the respawned pawn with
        // the spectated target passed as the third argument; at a round's end, with no pawn to
        // respawn, it stays purchased for the next respawn.
        if (isBuffPurchased && _ctrlToBeRespawned) {
            isBuffPurchased = false;
            // The buff lookup and Apply run 0.1 s after ToggleOff, and the lambda reads targetCtrl
            // then, which is the last spectated target.
            LeanTween.delayedCall(0.1f, () => {
                var b = GameInfo.ins.buffs.Find(x => x.type == buffType);
                b.Apply(null, _ctrlToBeRespawned, targetCtrl, 1);
            });
        }
    }

    void LateUpdate() {
        if (target == null) return;

        // The aim point sits 0.4 right, 1.1 up and 2 behind the target in its own frame; position
        // eases at Time.deltaTime * 10 and rotation at * 8, toward a point 100 ahead.
        var p_to = target.position + target.rotation * new Vector3(0.4f, 1.1f, -2f);
        camTr.position = Vector3.Lerp(camTr.position, p_to, Time.deltaTime * 10f);
        camTr.rotation = Quaternion.Lerp(camTr.rotation, Quaternion.LookRotation(target.position + target.forward * 100f - camTr.position), Time.deltaTime * 8f);
    }

    public void OnClick_buffByGold() {
        // Costs 100 gold; with less, the popup offers an ad instead, and its yes answer runs the
        // ad path.
        if (User.ins.csd.gold >= 100) {
            User.ins.AddGold(-100);
            isBuffPurchased = true;
            Jui.ins.ShowToast(Jui.Type.Notice, JLang.Get("Buff will be applied at next respawn.", "리스폰후 버프가 60초동안 적용됩니다."));
        }
        else {
            Jui.ins.ShowPopupYesNo(JLang.Get("Not enough money. watch Ad and get reward?", "골드가 부족합니다. 광고를 보고 리워드를 받으시겠습니까?"), () => {
                OnClick_buffByAd();
            });
        }
    }

    public void OnClick_buffByAd() {
        // The first callback marks the buff purchased; the other two only show error toasts for a
        // skipped or failed ad.
        StartCoroutine(App.ins.IEnum_showUnityAdWhenReady(() => {
            isBuffPurchased = true;
            Jui.ins.ShowToast(Jui.Type.Notice, JLang.Get("Buff will be applied at next respawn.", "리스폰후 버프가 60초동안 적용됩니다."));
        },
        () => { Jui.ins.ShowToast(Jui.Type.Error, JLang.Get("Ads skipped.", "광고가 스킵되었습니다.")); },
        () => { Jui.ins.ShowToast(Jui.Type.Error, JLang.Get("Ads failed.", "광고재생에 실패했습니다.")); }));
    }
}
