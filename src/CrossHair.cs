/*
 * Draws a HUD crosshair whose four arms spread with recoil and with a held spread value, and plays
 * feedback when a target is hit. Shot adds to a recoil term that decays, and SetGapFactor1 sets a
 * steady term. LateUpdate adds the two into the arm offsets on a fixed tick. ShowHitMark picks a
 * sprite, sound and scale by damage type, fills in the target's name, icon and health bars, and
 * sets hitFactor to 1. Each tick then lowers hitFactor to animate the hit mark and slide the white
 * bar down to the red one.
 */
using UnityEngine;
using UnityEngine.UI;

public class CrossHair : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it holds whichever instance woke last.
    /// </summary>
    public static CrossHair ins;
    public RectTransform  crossHairT;
    public RectTransform  crossHairB;
    public RectTransform  crossHairR;
    public RectTransform  crossHairL;
    /// <summary>
    /// When false, LateUpdate moves this object to a point in world space along the aim line every
    /// frame.
    /// </summary>
    [SerializeField] private bool   isOnMasterCanvas;
    [SerializeField] private Image  img_hitMark;
    [SerializeField] private CanvasGroup cg_hitted;
    [SerializeField] private CanvasGroup cg_cirtical;
    [SerializeField] private CanvasGroup cg_headShot;
    [SerializeField] private Text   txt_ammo;
    [SerializeField] private Text   txt_hittedName;
    [SerializeField] private Image  img_hittedIcon;
    [SerializeField] private Image  img_hittedHpbarRed;
    [SerializeField] private Image  img_hittedHpbarWhite;
    [SerializeField] private AnimationCurve curve_forHitted;
    [SerializeField] private AnimationCurve curve_forHit;
    [SerializeField] private AnimationCurve curve_forHitColor;
    [SerializeField] private AudioClip aClip_hitMark;
    [SerializeField] private AudioClip ac_clitical;
    [SerializeField] private AudioClip ac_headShot;
    [SerializeField] private Sprite spr_hitMark_normal;
    [SerializeField] private Sprite spr_hitMark_critical;
    [SerializeField] private Sprite spr_hitMark_headShot;

    public Image img_heatR;
    public Image img_heatL;

    public CanvasRenderer cr_scope;
    public Transform  targetTr;
    public Transform  camTr;

    private RectTransform rt_hitMark;
    private RectTransform rt_critical;
    private RectTransform rt_headShot;
    private RectTransform rt_hitted;

    private Transform tr;

    /// <summary>
    /// gapFactor0 is recoil spread: Shot adds to it, and LateUpdate lowers it and clamps it to
    /// 0..70. gapFactor1 is a steady spread that LateUpdate never changes.
    /// </summary>
    private float gapFactor0=0;
    private float gapFactor1=0;
    /// <summary>
    /// Hit animation progress. ShowHitMark sets it to 1, and each tick lowers it until it reaches
    /// zero or just below.
    /// </summary>
    private float hitFactor=0;

    private float hittedHpBarWhiteTarget;
    
    private float t_update = 0;
    /// <summary>
    /// LateUpdate does its spread and hit work only in steps of this many seconds, so the decay
    /// rates do not depend on frame rate.
    /// </summary>
    private float updateInterval = 0.03f;
    private float imgHitMarkScaleFactor = 1.0f;

    private void Awake()
    {
        ins = this;
        tr = transform;

        rt_critical = cg_cirtical.GetComponent<RectTransform>();
        rt_hitted = cg_hitted.GetComponent<RectTransform>();
        rt_headShot = cg_headShot.GetComponent<RectTransform>();
        rt_hitMark = img_hitMark.rectTransform;

        // The hitted and critical groups start out transparent but active. The head shot group is
        // left as it is in the scene.
        cg_hitted.alpha = 0.0f;
        cg_cirtical.alpha = 0.0f;

        cg_hitted.gameObject.SetActive(true);
        cg_cirtical.gameObject.SetActive(true);
    }

    public void Reset()
    {
        ToggleScope(false);
    }

    public void Shot(float _amount)
    {
        gapFactor0 += _amount;
    }

    public void SetGapFactor1(float _amout)
    {
        gapFactor1 = _amout;
    }

    public void ShowHitMark(Sprite _icon, string _name, float _dmg, float _hpM, float _hpC, DmgType _dmgType)
    {
        switch(_dmgType)
        {
            case DmgType.Critical:
                img_hitMark.sprite = spr_hitMark_critical;
                imgHitMarkScaleFactor = 1.3f;
                SceneControl.ins.r.aSources_bgm[0].PlayOneShot(ac_clitical, 3.0f);
                cg_cirtical.gameObject.SetActive(true);
                // Stops any fade still running on this object, so a new critical restarts from
                // full strength instead of two tweens writing to it at once.
                LeanTween.cancel(cg_cirtical.gameObject);
                // Runs t from 1 down to 0 over 1.3 seconds, samples both curves at t, and hides
                // the object when done.
                LeanTween.value(cg_cirtical.gameObject, (float t) =>
                {
                    cg_cirtical.alpha = curve_forHitColor.Evaluate(t);
                    rt_critical.localScale = Vector3.one * curve_forHitted.Evaluate(t);
                }, 1.0f, 0.0f, 1.3f).setOnComplete(()=>
                {
                    cg_cirtical.gameObject.SetActive(false);
                });
                break;
              case DmgType.HeadShot:
                img_hitMark.sprite = spr_hitMark_headShot;
                imgHitMarkScaleFactor = 1.3f;
                SceneControl.ins.r.aSources_bgm[0].PlayOneShot(ac_headShot, 3.0f);
                cg_headShot.gameObject.SetActive(true);
                LeanTween.cancel(cg_headShot.gameObject);
                 LeanTween.value(cg_headShot.gameObject, (float t)=>
                {
                      cg_headShot.alpha = curve_forHitColor.Evaluate(t);
                      rt_headShot.localScale = Vector3.one * curve_forHitted.Evaluate(t);
                },1.0f,0.0f,1.3f).setOnComplete(()=>
                {
                     cg_headShot.gameObject.SetActive(false);
                });
                break;
              default:
                    img_hitMark.sprite = spr_hitMark_normal;
                    imgHitMarkScaleFactor = 1.2f;
                    SceneControl.ins.r.aSources_bgm[0].PlayOneShot(aClip_hitMark, 5.0f);
                break;
        }
        
        hitFactor = 1.0f;

        txt_hittedName.text = _name;
        img_hittedIcon.sprite = _icon;
        // Needs _hpM above zero. For example, with _hpM 100, _hpC 40 and _dmg 25, red shows 0.4
        // and white shows 0.65, so white marks the health just lost.
        img_hittedHpbarRed.fillAmount = _hpC/_hpM;
        img_hittedHpbarWhite.fillAmount = (_hpC+_dmg)/_hpM;
        
        hittedHpBarWhiteTarget = img_hittedHpbarRed.fillAmount;
    }

    public void ToggleScope(bool _isOn)
    {  
        cr_scope.gameObject.SetActive(_isOn);
    }

    private void LateUpdate()
    {
        if(!isOnMasterCanvas)
        {
            // Puts the crosshair 40 units from the camera, toward a point 300 units along the
            // target's forward direction.
            tr.position = camTr.position + ((targetTr.position+targetTr.rotation*new Vector3(0,0,300))-camTr.position).normalized * 40;
        }

        t_update += Time.deltaTime;
        
        if(t_update < updateInterval)
        {
            return;
        }

        // Resetting to zero throws away any extra time, so on long frames the ticks fall behind
        // real time.
        t_update = 0;

        if(gapFactor0 > 0)
        {
            // Each tick removes 12 units, so a full gap of 70 closes in six ticks, about 0.18
            // seconds.
            gapFactor0 -= updateInterval*400.0f;
            gapFactor0 = Mathf.Clamp(gapFactor0, 0 , 70);
        }

        float _gap = gapFactor0+gapFactor1;
        // Each arm sits 15 units from the center plus the current gap.
        crossHairT.anchoredPosition = new Vector2(0,15+_gap);
        crossHairB.anchoredPosition = new Vector2(0,-15-_gap);
        crossHairR.anchoredPosition = new Vector2(15+_gap,0);
        crossHairL.anchoredPosition = new Vector2(-15-_gap,0);

        if(hitFactor > 0)
        {
            // Losing 0.03 per tick, the animation runs about 34 ticks, roughly one second. The
            // curves are read from 1 down toward 0.
            hitFactor -= updateInterval;

            cg_hitted.alpha = curve_forHitColor.Evaluate(hitFactor);
            rt_hitted.localScale = Vector3.one * curve_forHitted.Evaluate(hitFactor);

            rt_hitMark.localScale = Vector3.one * curve_forHit.Evaluate(hitFactor) * imgHitMarkScaleFactor;

            // The weight toward the current fill is hitFactor itself, so early ticks barely move
            // the bar. The bar reaches the red target as hitFactor reaches zero.
            img_hittedHpbarWhite.fillAmount = Mathf.Lerp(hittedHpBarWhiteTarget, img_hittedHpbarWhite.fillAmount, hitFactor);
        }
    }
}
