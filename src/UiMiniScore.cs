/*
 * Keeps a mini scoreboard with one row per Controllable. OnPlayerAdded clones the hidden row
 * template under liRoot and keeps its parts in a Li. The other handlers find a row by its
 * controllable to refresh hp, name colour, rank or score. Only OnScoreChanged reorders the rows;
 * the others show the row's current list position as its rank.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

public class UiMiniScore : SerializedMonoBehaviour {

    public static UiMiniScore ins;

    /// <summary>
    /// Sorted by score after each score change, so list index plus one is the rank shown.
    /// </summary>
    private List<Li> lis; 
    [Serializable]
    private class Li
    {
        public Controllable ctrl;
        public Transform liTr;
        public Image img_icon;
        public Image img_hp;
        public Text txt_rank;
        public Text txt_score;
        public Text txt_name;
    }

    [SerializeField]
    private Transform liRoot;
    [SerializeField]
    private GameObject liP;

    /// <summary>
    /// Keyed by the tag of a non-local controllable; looking up a tag that is not here makes the
    /// indexer throw.
    /// </summary>
    public Dictionary<string,Color> tagColors;
    public Dictionary<string,Color> tagColorsOnDie;
    [SerializeField]
    private Color playerColor;
    [SerializeField]
    private Color playerColorOnDie;

    private void Awake()
    {
        ins = this;

        lis = new List<Li>();
        liP.SetActive(false);
    }

    public void OnPlayerAdded(Controllable _ctrl)
    {
        GameObject item = Instantiate(liP);
        Transform itemTr = item.transform;
        // Row parts are found by child name, so the template must keep these exact child names.
        Text txt_rank = itemTr.Find("txt_rank").GetComponent<Text>();
        Text txt_score = itemTr.Find("txt_score").GetComponent<Text>();
        Text txt_name = itemTr.Find("txt_name").GetComponent<Text>();
        Image img_icon = itemTr.Find("img_icon").GetComponent<Image>();
        Image img_hp = itemTr.Find("img_hpBar").GetComponent<Image>();
        item.SetActive(true);
        itemTr.SetParent(liRoot);
        itemTr.localScale = Vector3.one;
        Li _li = new Li {ctrl = _ctrl, liTr = itemTr, img_icon = img_icon, img_hp = img_hp, txt_rank = txt_rank, txt_score = txt_score, txt_name =  txt_name};
        lis.Add(_li);

        // 初始化值
        UpdateLi(lis.IndexOf(_li) + 1, _ctrl.score, _li);
        _li.img_icon.sprite = _li.ctrl.icon;
        // Fill is current over max hp, so 30 of 120 gives 0.25.
        _li.img_hp.fillAmount = _li.ctrl.hp.c/_li.ctrl.hp.m;
        _li.txt_name.text = _li.ctrl.uiMarkCtrl.displayedName;
        _li.txt_name.color = _ctrl.isLocal ? playerColor : tagColors[_ctrl.tag];
    }

    public void OnPlayerRemoved(Controllable _ctrl)
    {
        Li _target = lis.Find(x => x.ctrl == _ctrl);
        Destroy(_target.liTr.gameObject);
        lis.Remove(_target);
    }

    public void OnHpChanged(Controllable _ctrl)
    {
        var _li = lis.Find(x => x.ctrl == _ctrl);
        _li.img_hp.fillAmount = _li.ctrl.hp.c / _li.ctrl.hp.m;
    }

    public void OnScoreChanged(Controllable _ctrl)
    {
        // Sorts rows by score from high to low, then moves each one to last sibling in that order
        // to rebuild the layout. For example, scores 5, 9, 7 become 9, 7, 5 with ranks 1, 2, 3.
        lis = lis.OrderByDescending(x => x.ctrl.score).ToList();
        for (int i = 0; i < lis.Count; i++)
        {
            lis[i].liTr.SetAsLastSibling();
            UpdateLi(i+1, lis[i].ctrl.score, lis[i]);
        }
    }

    public void OnPlayerSpawn(Controllable _ctrl)
    {
        var _li = lis.Find(x => x.ctrl == _ctrl);
        _li.txt_name.color =_ctrl.isLocal ? playerColor : tagColors[_ctrl.tag];
        UpdateLi(lis.IndexOf(_li) + 1, _ctrl.score, _li);
    }

    public void OnPlayerDie(Controllable _ctrl)
    {
        var _li = lis.Find(x => x.ctrl == _ctrl);
        _li.txt_name.color = _ctrl.isLocal ? playerColorOnDie : tagColorsOnDie[_ctrl.tag];
        UpdateLi(lis.IndexOf(_li) + 1, _ctrl.score, _li);
    }


    private void UpdateLi(int _rank, float _score, Li _li)
    {
        _li.txt_rank.text = _rank.ToString();
        // N0 rounds to a whole number with group separators, so 12345.6 shows as 12,346 under an
        // English culture.
        _li.txt_score.text = _score.ToString("N0");
    }
}
