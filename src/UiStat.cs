/*
 * Fills the stat panel for a pawn. It shows the unspent skill points and rebuilds one row per stat
 * from a prefab, finding each row's texts and level-up button by child name.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UiStat : MonoBehaviour {
    public static UiStat ins;
    public GameObject p_uiStatLi;
    public Transform uiStatLiRoot;

    [SerializeField] Text txt_availableStat;
    List<GameObject> i_uiStatLis;
    OnStatPointChanged onStatPointChanged;

    void Awake() {
        i_uiStatLis = new List<GameObject>();
        ins = this;
    }

    public void SetUiStatListItems(Pawn _pawn, List<StatS> stats) {
        // Zero or fewer points blank the label; 3 points show "3 point".
        if (_pawn.s.skillPoint > 0){
            txt_availableStat.text = _pawn.s.skillPoint + " point";
        }
        else{
            txt_availableStat.text = string.Empty;
        }

        JMethod.DestroyAndClear(i_uiStatLis);
        for (int i = 0; i < stats.Count; i++) {
            GameObject go_ = Instantiate(p_uiStatLi);
            i_uiStatLis.Add(go_);
            Transform root_ = JMethod.AttachTo(go_, uiStatLiRoot, Vector2.zero);
            // The row prefab needs children named txt_stat and txt_lv, and Strength rows also need
            // btn_statUp. A missing child makes Find return null and the following call throw.
            Text txt_ = root_.Find("txt_stat").GetComponent<Text>();
            Text txt_statLv_ = root_.Find("txt_lv").GetComponent<Text>();
            StatType type_ = stats[i].t;
            txt_.text = type_ + " : " + stats[i].c.ToString("0.##");
            // Strength shows "-" as its level and hides its level-up button; every other stat
            // shows its level l. The continue only moves to the next stat.
            switch (type_) {
                case StatType.Strength:
                    txt_statLv_.text = "-";
                     root_.Find("btn_statUp").gameObject.SetActive(false);
                    continue;
                default:
                    txt_statLv_.text = stats[i].l.ToString();
                    continue;
            }
        }
    }

    void UpdateUiStatListItem(Pawn pawn, string statName) {
        GameObject go_ = Instantiate(p_uiStatLi);
        i_uiStatLis.Add(go_);
        Transform root_ = JMethod.AttachTo(go_, uiStatLiRoot, Vector2.zero);
        Text txt_ = root_.Find("txt_stat").GetComponent<Text>();
        txt_.text = statName + " : " + GetStatVal(pawn, statName);
    }

    int GetStatVal(Pawn pawn, string statName){
        return 0;
    }

    void SetStatVal(Pawn pawn, string statName, int deltaVal){
        
    }

    delegate void OnStatPointChanged(int statPoint);
}
