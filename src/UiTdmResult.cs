/*
 * Shows the end-of-match result, with the title and colour of the result type. It scores every
 * exposed controllable in two passes and counts the local player's numbers up on screen, then
 * after a second lists all players ranked. The local player's gold, experience, ad gold, kills and
 * deaths wait in fields until a reward button pays them into User and saves.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System;

public class UiTdmResult : MonoBehaviour {
    public enum Type {
        BlueTeamWin,
        RedTeamWin,
        TeamLose,
        Draw,
        Sucess,
        Fail,
    }
    [Serializable]
    public class TypeInfo {
        public Type type;
        public JLang.Data title;
        public Color titleBarColor;
        public bool isSuccess;
    }

    [SerializeField] UiGamePopups ugp;

    [SerializeField] RectTransform rt_root;
    [SerializeField] Image img_titleBar;
    [SerializeField] Text txt_titleBar;

    [SerializeField] Text txt_scoreByDmg;
    [SerializeField] Text txt_scoreByKill;
    [SerializeField] Text txt_bonusByTeamWin;
    [SerializeField] Text txt_bonusByRanking;
    [SerializeField] Text txt_scoreTotal;

    [SerializeField] Text txt_rewardGold;
    [SerializeField] Text txt_rewardExp;
    [SerializeField] Text txt_rewardGoldAd;

    [SerializeField] RectTransform root_li;
    [SerializeField] GameObject p_li;

    /// <summary>
    /// Needs an entry for each Type that Show receives; otherwise Find returns null and setting the
    /// title throws.
    /// </summary>
    [SerializeField] List<TypeInfo> typeInfos;

    float rewardGold;
    float rewardExp;
    float rewardGoldAd;
    int kills;
    int deaths;

    public void Show(Type _type) {
        if (UiPlayerList.ins.isShown) {
            UiPlayerList.ins.Hide(false);
        }
        rt_root.gameObject.SetActive(true);
        StartCoroutine("IEnum_show", _type);
    }

    public void Hide() {
        rt_root.gameObject.SetActive(false);
    }

    List<GameObject> gos_li = new List<GameObject>();
    IEnumerator IEnum_show(Type _type) {
        List<Controllable> exposedCtrls = GameManager.ins.GetExposedCtrls();
        TypeInfo typeInfo_ = typeInfos.Find(x => x.type == _type);

        txt_titleBar.text = JLang.ToStr(typeInfo_.title);
        img_titleBar.color = typeInfo_.titleBarColor;

        txt_scoreByDmg.text = "0";
        txt_scoreByKill.text = "0";
        txt_bonusByTeamWin.text = "0";
        txt_bonusByRanking.text = "0";
        txt_scoreTotal.text = "0";
        txt_rewardGold.text = "0";
        txt_rewardExp.text = "0";
        txt_rewardGoldAd.text = "0";

        for (int i = 0; i < exposedCtrls.Count; i++) {
            float scoreByDmg_ = exposedCtrls[i].scoreByDmg;
            float scoreByKill_ = exposedCtrls[i].scoreByKill;
            // On a success type the team bonus is half of damage plus kill score, and 0 otherwise:
            // 400 and 200 give a bonus of 300 and a total of 900.
            float bonusScoreByTeamWin_ = typeInfo_.isSuccess ? (scoreByDmg_ + scoreByKill_) * 0.5f : 0;
            float tot_ = scoreByDmg_ + scoreByKill_ + bonusScoreByTeamWin_;
            exposedCtrls[i].score = tot_;

            if (exposedCtrls[i].isLocal) {
                kills = exposedCtrls[i].kills;
                deaths = exposedCtrls[i].deaths;
                StartCoroutine(IEnum_numberUp(txt_scoreByDmg, scoreByDmg_));
                StartCoroutine(IEnum_numberUp(txt_scoreByKill, scoreByKill_, 0.3f));
                StartCoroutine(IEnum_numberUp(txt_bonusByTeamWin, bonusScoreByTeamWin_, 0.6f));
            }
        }

        for (int i = 0; i < exposedCtrls.Count; i++) {
            float scoreByDmg_ = exposedCtrls[i].scoreByDmg;
            float scoreByKill_ = exposedCtrls[i].scoreByKill;
            // The ranking bonus falls linearly with position in GetExposedCtrls order, not by
            // score, from 30% at index 0 toward 0. With 4 players, index 2 gets 15%, so a base of
            // 600 adds 90.
            float rn_ = (float)i / exposedCtrls.Count;
            float bonusScoreByRanking_ = (scoreByDmg_ + scoreByKill_) * Mathf.Lerp(0.3f, 0, rn_);
            float tot_ = exposedCtrls[i].score + bonusScoreByRanking_;
            exposedCtrls[i].score = tot_;

            if (exposedCtrls[i].isLocal) {
                // Gold is 9% and experience 18% of the total, and ad gold is at least 150: a total
                // of 1080 gives 97.2 gold, 194.4 experience and 150 ad gold.
                rewardGold = tot_ * 0.09f;
                rewardExp = tot_ * 0.18f;
                rewardGoldAd = Mathf.Max(150, rewardGold * 1);
                kills = exposedCtrls[i].kills;
                deaths = exposedCtrls[i].deaths;
                // Delays stagger the count-ups from 0 to 1.7 seconds so the lines fill one after
                // another.
                StartCoroutine(IEnum_numberUp(txt_bonusByRanking, bonusScoreByRanking_, 0.9f));
                StartCoroutine(IEnum_numberUp(txt_scoreTotal, tot_, 1.1f));
                StartCoroutine(IEnum_numberUp(txt_rewardGold, rewardGold, 1.3f));
                StartCoroutine(IEnum_numberUp(txt_rewardExp, rewardExp, 1.5f));
                StartCoroutine(IEnum_numberUp(txt_rewardGoldAd, rewardGoldAd, 1.7f));
            }
        }

        p_li.SetActive(false);
        // Rows from an earlier showing are destroyed before the new list is built.
        JMethod.DestroyAndClear(gos_li);
        yield return new WaitForSeconds(1);
        // Final order is score high to low, then kills high to low, then the earliest spawn time
        // first.
        exposedCtrls = exposedCtrls.OrderByDescending(x => x.score).ThenByDescending(x=>x.kills).ThenBy(x => x.spawnTime).ToList();
        for (int i = 0; i < exposedCtrls.Count; i++) {
            // Each exposed controllable must be a Pawn, and its rank must be a valid index into
            // the rank infos.
            Pawn pawn_ = (Pawn)exposedCtrls[i];
            RankInfo.Info rankInfo = GameInfo.ins.rankInfo.infos[pawn_.s.rank];
            GameObject go_ = Instantiate(p_li);
            RectTransform liRt_ = JMethod.AttachTo(go_, root_li, Vector2.zero);
            liRt_.Find("txt_ranking").GetComponent<Text>().text = (i + 1).ToString();
            liRt_.Find("img_icon").GetComponent<Image>().sprite = rankInfo.icon;
            liRt_.Find("txt_lv").GetComponent<Text>().text = "Lv." + pawn_.s.l;
            liRt_.Find("txt_name").GetComponent<Text>().text = pawn_.s.name;
            liRt_.Find("txt_kd").GetComponent<Text>().text = pawn_.kills + "K / " + pawn_.deaths + "D";
            if (pawn_.pView.owner != null) {
                liRt_.Find("txt_score").GetComponent<Text>().text = Mathf.RoundToInt(pawn_.score).ToString("N0");
            } else {
                liRt_.Find("txt_score").GetComponent<Text>().text = Mathf.RoundToInt(pawn_.score).ToString("N0");
            }
            gos_li.Add(go_);
            go_.SetActive(true);
        }
    }

    /// <summary>
    /// After the delay it counts up in steps of 5 every 0.03 seconds, then writes the exact target.
    /// A target of 12 shows 5, 10 and 15 before settling on 12, and a target of 0 or less is
    /// written at once.
    /// </summary>
    IEnumerator IEnum_numberUp(Text _txt, float _targetVal, float _delay = 0) {
        yield return new WaitForSeconds(_delay);
        float v = 0;
        float gap_ = 5;
        while (v < _targetVal) {
            v += gap_;
            _txt.text = v.ToString("N0");
            yield return new WaitForSeconds(0.03f);
        }
        _txt.text = _targetVal.ToString("N0");
    }

    /// <summary>
    /// The ad gold is added and saved only inside the callback handed to the ad coroutine.
    /// </summary>
    public void OnClick_adReward() {
        StartCoroutine(App.ins.IEnum_showUnityAdWhenReady(() => {
            User.ins.AddGold(rewardGoldAd);
            User.ins.SaveCsd();
        }));
    }

    public void OnClick_getReward() {
        Hide();
        User.ins.csd.kills += kills;
        User.ins.csd.deaths += deaths;
        User.ins.AddGold(rewardGold);
        // The level-up popup shows only on a level up, along with the rank-up flag and the current
        // rank's info.
        bool isLv_ = User.ins.AddExpAndIsLvUp(rewardExp);
        bool isRank_ = User.ins.CheckAndIsRankUp();
        if (isLv_) {
            RankInfo.Info rankInfo = GameInfo.ins.rankInfo.infos[User.ins.csd.rank];
            ugp.Show_lvUpPopup(User.ins.csd.lv, isRank_, rankInfo);
        }
        User.ins.SaveCsd();
    }
}
