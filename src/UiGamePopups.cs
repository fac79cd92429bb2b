/*
 * Shows the in-game kill, level-up and rank-up popups and a movable text message. Each popup plays
 * its sound through the scene's first background-music source and starts transparent. It fades in
 * over 0.5 s after a 0.5 s delay, then fades out over 0.5 s starting 3 s after the call, so it is
 * fully visible from 1 s to 3 s and gone by 3.5 s. Every tween is keyed to this component's
 * GameObject, so one cancel reaches all popups and the timed message.
 */
using UnityEngine;
using UnityEngine.UI;

public class UiGamePopups : MonoBehaviour
{
    //============================//
    // Fields
    //============================//
    // common
    public static UiGamePopups ins;
    // killPopup
    [SerializeField] RectTransform rt_killPopup;
    [SerializeField] RectTransform rt_lvUpPopup;
    [SerializeField] RectTransform rt_rankUpPopup;
    [SerializeField] CanvasGroup cg_killPopup;
    [SerializeField] CanvasGroup cg_lvUpPopup;
    [SerializeField] CanvasGroup cg_rankUpPopup;
    [SerializeField] Image img_killedIcon;
    [SerializeField] Text txt_killedName;
    [SerializeField] Text txt_killReward0;
    [SerializeField] Text txt_killReward1;
    [SerializeField] Text txt_lv;
    [SerializeField] Text txt_rank;
    [SerializeField] AudioClip ac_killPopup;
    [SerializeField] AudioClip ac_lvUp;
    [SerializeField] AudioClip ac_rankUP;
    [SerializeField] ParticleSystem ptc_killPopup;
    [SerializeField] Text txt_msg;
    [SerializeField] RectTransform rt_msgRoot;
    
    //============================//
    // Unity methods
    //============================//
    void Awake ()
    {
        // Other scripts reach the popups through this static reference, so they must not call it
        // before this Awake has run; a later instance's Awake replaces it.
        ins = this;
    }
    
    //============================//
    // Methods
    //============================//
    public void Show_killPopup(Sprite _icon, string _displayedName, float _rewardScore, bool _isLvUp, bool _isRankUp)
    {
        // Cancels every tween on this GameObject, not only earlier kill-popup fades. A running
        // level-up or rank-up fade with its completion step, and a pending timed-message hide, are
        // dropped too, while a repeated kill restarts its own timeline from zero.
        LeanTween.cancel(gameObject);
        
        img_killedIcon.sprite = _icon;
        txt_killedName.text = _displayedName;
        // N0 rounds to a whole number with group separators, so 1234.6f becomes "Score +1,235"
        // under an English culture.
        txt_killReward0.text = "Score +" + _rewardScore.ToString("N0");
        
        SceneControl.ins.r.aSources_bgm[0].PlayOneShot(ac_killPopup, 3f);
        
        rt_killPopup.gameObject.SetActive(true);
        ptc_killPopup.Play();
        cg_killPopup.alpha = 0f;
        LeanTween.delayedCall(gameObject, 0.5f, () => 
        { 
            LeanTween.value(gameObject, t =>
            {
                cg_killPopup.alpha = t;
            }, 0, 1, 0.5f);
        });
        // Queued at once with its own 3 s delay, independent of the fade-in; afterwards the popup
        // object stays active at alpha 0.
        LeanTween.value(gameObject, t =>
        {
            cg_killPopup.alpha = t;
        }, 1, 0, 0.5f).setDelay(3f);
    }
    
    public void Show_lvUpPopup(int _lv, bool _isRankUp, RankInfo.Info _rankingInfo)
    {
        SceneControl.ins.r.aSources_bgm[0].PlayOneShot(ac_lvUp, 3f);
        
        txt_lv.text = _lv.ToString();
        rt_lvUpPopup.gameObject.SetActive(true);
        cg_lvUpPopup.alpha = 0f;
        LeanTween.delayedCall(gameObject, 0.5f, () => 
        { 
            LeanTween.value(gameObject, t =>
            {
                cg_lvUpPopup.alpha = t;
            }, 0, 1, 0.5f);
        });
        LeanTween.value(gameObject, t =>
        {
            cg_lvUpPopup.alpha = t;
        }, 1, 0, 0.5f).setDelay(3f).setOnComplete(()=>
        {
            // Runs only if the fade-out completes uncancelled; the rank-up popup is chained here
            // so it starts at 3.5 s, after the level-up popup is gone, and _rankingInfo is used
            // only in that case.
            rt_lvUpPopup.gameObject.SetActive(false);
            if (_isRankUp)
            {
                Show_rankUpPopup(_rankingInfo);
            }
        });
    }

    public void Show_rankUpPopup(RankInfo.Info _rankingInfo)
    {
        SceneControl.ins.r.aSources_bgm[0].PlayOneShot(ac_rankUP, 3f);
        
        txt_rank.text = JLang.ToStr(_rankingInfo.name);
        rt_rankUpPopup.gameObject.SetActive(true);
        cg_rankUpPopup.alpha = 0f;
        LeanTween.delayedCall(gameObject, 0.5f, () => 
        { 
            LeanTween.value(gameObject, t =>
            {
                cg_rankUpPopup.alpha = t;
            }, 0, 1, 0.5f);
        });
        LeanTween.value(gameObject, t =>
        {
            cg_rankUpPopup.alpha = t;
        }, 1, 0, 0.5f).setDelay(3f).setOnComplete(()=>
        {
            rt_rankUpPopup.gameObject.SetActive(false);
        });
    }

    //------------------------------------------------------------------//
    // method : ShowMsg
    //------------------------------------------------------------------//
    public virtual void ShowMsg(string _str, float _posX = 0, float _posY = 220)
    {
        // The anchored position defaults to (0, 220), and the message stays up until HideMsg or a
        // timed hide turns it off.
        txt_msg.text = _str;
        rt_msgRoot.anchoredPosition = new Vector2(_posX, _posY);
        rt_msgRoot.gameObject.SetActive(true);
    }
    
    public virtual void ShowMsg(string _str, float _duration)
    {
        txt_msg.text = _str;
        // Keeps the anchored position left by the last positioned ShowMsg; the hide fires after
        // _duration seconds unless tweens on this object are cancelled first.
        rt_msgRoot.gameObject.SetActive(true);
        LeanTween.delayedCall(gameObject, _duration, ()=> { rt_msgRoot.gameObject.SetActive(false); });
    }
    
    //------------------------------------------------------------------//
    // method : HideMsg
    //------------------------------------------------------------------//
    public virtual void HideMsg()
    {
        rt_msgRoot.gameObject.SetActive(false);
    }
    
    //------------------------------------------------------------------//
    // method : UpdateMsg
    //------------------------------------------------------------------//
    public virtual void UpdateMsg(string _str)
    {
        // Changes only the text; visibility and position stay as they are.
        txt_msg.text = _str;
    }
}
