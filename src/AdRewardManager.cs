/*
 * Runs a watch-an-ad buff offer. TryGetReward stores the caller's completion and cancel callbacks,
 * then shows a bilingual yes/no popup listing the boost targets. Yes arms rewardCnt and starts the
 * video; no clears it and runs the cancel callback. GetReward copies the target multipliers into
 * the active ones and runs the stored completion callback. CancleReward offers a retry, and
 * RemoveReward resets every multiplier to 1.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class AdRewardManager : MonoBehaviour
{
    public static AdRewardManager ins;
    [SerializeField]
    Dictionary<StatType, float> statBoostTargets = new Dictionary<StatType, float>();

    //: 보상은 한번 하면 리셋됨.
    [SerializeField]
    int rewardCntTarget = 5;
    [SerializeField]
    float goldBoostTarget = 1.5f;
    [SerializeField]
    float expBoostTarget = 1.5f;
    [SerializeField]
    float ammoBoostTarget = 1.5f;//Item Atk 등이 아니라 실질 탄넣기 버튼에 곱해질 수치.

    /// <summary>
    /// Set to rewardCntTarget on accepting the offer and back to 0 on decline, cancel or removal.
    /// </summary>
    public int rewardCnt = 0;
    /// <summary>
    /// Active multipliers, where 1 means no buff.
    /// </summary>
    public float goldBoost = 1;
    public float expBoost = 1;
    public float ammoBoost = 1;
    public Dictionary<StatType, float> statBoosts;

    Action actOnComplete;
    Action actOnCancle;

    void Awake()
    {
        ins = this;
    }

    public void TryGetReward(Action _actOnComplete, Action _actOnCancle)
    {
        actOnComplete = _actOnComplete;
        actOnCancle = _actOnCancle;

        string tExp = "광고를 시청하시면 게임플레이중 캐릭터에 아래 효과들이 적용됩니다.";
        string tEng = "After watching AD, Buff will be applyed.";
        tExp += "\n효과는 캐릭터 스폰시마다 자동으로 적용됩니다.";
        tEng += "\nBuff effect will be apllyied every respawns automatically.";
        tExp += "\n";
        tEng += "\n";
        // Only targets above 1 are listed, as percentages: a target of 1.5 prints 150%.
        if (goldBoostTarget > 1)
        {
            tExp += "\n골드 획득량 : " + (goldBoostTarget * 100) + "%";
            tEng += "\ngold : " + (goldBoostTarget * 100) + "%";
        }
        if (expBoostTarget > 1)
        {
            tExp += "\n경험치 획득량 : " + (expBoostTarget * 100) + "%";
            tEng += "\nExp : " + (expBoostTarget * 100) + "%";
        }
        if (ammoBoostTarget > 1)
        {
            tExp += "\n탄약 : " + (ammoBoostTarget * 100) + "%";
            tEng += "\nSmmo : " + (ammoBoostTarget * 100) + "%";
        }
        foreach (var item in statBoostTargets)
        {
        }

        // The English text is passed first and the Korean second, the same order as every other
        // JLang.Get call here.
        Jui.ins.ShowPopupYesNo(JLang.Get(tEng, tExp),
            () =>
            {
                rewardCnt = rewardCntTarget;
                App.ins.ShowVideo();
            },
             () =>
             {
                 rewardCnt = 0;
                 actOnCancle.Invoke();
             }
             );
    }

    public void GetReward()
    {
        Jui.ins.ShowToast(Jui.Type.Notice, JLang.Get("Buff applied.", "버프가 적용되었습니다."), 1.5f);
        //특별히 해줄 것은 없와
        goldBoost = goldBoostTarget;
        expBoost = expBoostTarget;
        ammoBoost = ammoBoostTarget;

        // This assigns the same dictionary object rather than a copy, so a change to either one
        // shows through both.
        statBoosts = statBoostTargets;

        // GetReward must follow a TryGetReward call, because it invokes the callback stored there.
        actOnComplete();
    }

    public void RemoveReward()
    {
        Jui.ins.ShowToast(Jui.Type.Notice, JLang.Get("Buff removed.", "버프효과가 사라졌습니다."), 1.5f);

        rewardCnt = 0;
        goldBoost = 1;
        expBoost = 1;
        ammoBoost = 1;
        statBoosts = new Dictionary<StatType, float>();
    }

    public void CancleReward()
    {
        rewardCnt = 0;
        string tExp = "광고가 취소되어 리워드를 받지 못했습니다. 다시 시도하시겠습니까?";
        string tEng = "Reward cancled. Try again?";
        // A retry keeps the stored callbacks, so a later GetReward still reaches the original
        // completion action.
        Jui.ins.ShowPopupYesNo(JLang.Get(tEng, tExp),
            () =>
            {
                App.ins.ShowVideo();
            },
             () =>
             {
                 actOnCancle();
             }
             );
    }

}
