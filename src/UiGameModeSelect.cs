/*
 * Builds one list entry per enabled game mode by cloning a hidden template at startup. Each
 * entry's button asks the title manager to start its room-connection coroutine with that mode's
 * stage settings. If the mode lists a required thing type, the button first checks that the user's
 * first pawn owns it and shows a popup otherwise. While active, Update refreshes the global player
 * count and each entry's player total about every three seconds.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UiGameModeSelect : MonoBehaviour
{
    [System.Serializable]
    public class Mode
    {
        public Stage.Mode mode;
        public bool isOnUse;
        public bool isRandomStage;
        public string stagePath;
        public JLang.Data name;
        public JLang.Data description;
        public List<Thing.Type> requiredThingTypes;
    }

    public class LiData
    {
        public Stage.Mode stageMode;
        public string stageName;
        public Text txt_playerCnt;
    }

    [SerializeField]
    TitleManager titleM;
    [SerializeField]
    Transform root_li;
    [SerializeField]
    GameObject p_li;
    [SerializeField]
    Text txt_currentPlayerCnt;
    [SerializeField]
    List<Mode> modes;

    List<LiData> liDatas = new List<LiData>();

    void Awake()
    {
        // The template stays hidden so only the clones, which are activated one by one, appear in
        // the list.
        p_li.SetActive(false);

        // Disabled modes are dropped here, so liDatas is filled in the same order as the remaining
        // modes.
        modes = modes.FindAll(x => x.isOnUse);

        for (int i = 0; i < modes.Count; i++)
        {
            // Copying the mode into a local gives each click handler its own mode instead of
            // reading the shared loop index later.
            var mode_ = modes[i];
            var goLi = Instantiate(p_li);
            var tLi = goLi.transform;
            var btn = tLi.GetComponent<Button>();
            var txt_playerCnt = tLi.Find("txt_playerCnt").GetComponent<Text>();

            var liData = new LiData()
            {
                stageMode = mode_.mode,
                stageName = mode_.stagePath,
                txt_playerCnt = txt_playerCnt
            };

            liDatas.Add(liData);

            goLi.SetActive(true);
            tLi.SetParent(root_li);
            // Resetting the scale after parenting keeps clones from taking on a scale distorted by
            // the parent.
            tLi.localScale = Vector3.one;
            tLi.Find("txt_name").GetComponent<Text>().text = JLang.ToStr(mode_.name);
            tLi.Find("txt_descrition").GetComponent<Text>().text = JLang.ToStr(mode_.description);
            btn.onClick.AddListener(() =>
            {
                // Only the first required type is checked against only the first pawn, and any
                // further listed types are ignored.
                if (mode_.requiredThingTypes.Count > 0)
                {
                    var pawnS_ = User.ins.s.pawnSs[0];

                    if (pawnS_.thingSs.Exists(x => x.GetThingType() == mode_.requiredThingTypes[0]))
                    {
                        titleM.StartCoroutine(
                            titleM.IEnum_tryConnectToGameRoom(mode_.mode, mode_.stagePath, mode_.isRandomStage)
                        );
                    }
                    else 
                    {
                         var thingTypeInfo_ = GameInfo.ins.GetThingTypeInfo(mode_.requiredThingTypes[0]);
                         Jui.ins.Show_popupOk(JLang.Get("You must have a " + JLang.ToStr(thingTypeInfo_.name),JLang.ToStr(thingTypeInfo_.name)+ "이 필요합니다."),()=>{});
                    }
                }
                else
                {
                    titleM.StartCoroutine(
                        titleM.IEnum_tryConnectToGameRoom(mode_.mode, mode_.stagePath, mode_.isRandomStage)
                    );
               }
            });
        }
    }
    
    public void Show()
    {
        gameObject.SetActive(true);
    }
    
    public void Hide()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Starting at 10 lets the first Update pass the 3-second check, so the labels are filled at
    /// once.
    /// </summary>
    float t = 10;
    void Update()
    {
        t += Time.deltaTime;
        if (t < 3f)
            return;
        
        t = 0f;
        txt_currentPlayerCnt.text =JLang.Get("Connected players : ","접속중인 플레이어 : ") + PhotonNetwork.countOfPlayers;

        var rooms = PhotonNetwork.GetRoomList().ToList();

        for (int i = 0; i < liDatas.Count; i++)
        {
            var roomsWithStageName = rooms.FindAll(x => 
                (string)x.CustomProperties["stage"] == liDatas[i].stageName
            );

            // For example, two rooms on this stage holding 3 and 2 players give a total of 5.
            var playerCnt_ = roomsWithStageName.Sum(x => x.PlayerCount);

            liDatas[i].txt_playerCnt.text = playerCnt_ + JLang.Get( " players online" ,"플레이어 온라인");
        }
    }
}
