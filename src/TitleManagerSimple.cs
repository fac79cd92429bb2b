/*
 * Drives the title scene from start-up to loading a game scene. Awake picks offline mode when
 * there is no internet. The Start coroutine sets up text and music, waits for the network, then
 * either prompts for a nickname or calls ConnectToServer. Offline, ConnectToServer calls
 * OnJoinedLobby directly; online, it connects with PUN, which calls OnJoinedLobby by name once the
 * lobby is joined. Depending on type, OnJoinedLobby shows a mode popup, the stage selector or the
 * auto-connect panel. These lead into IEnum_tryConnectToGameRoom, which searches for a matching
 * room and changes scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class TitleManagerSimple : MonoBehaviour
{
    /// <summary>
    /// Selects which UI OnJoinedLobby and Update open after the lobby is joined.
    /// </summary>
    [SerializeField] private Type type;
    [SerializeField] private GameObject camGo;
    [SerializeField] private Text txt_title;
    [SerializeField] private Text txt_version;
    [SerializeField] private Text txt_connectState;
    [SerializeField] private RectTransform rt_autoConnectPopup;
    [SerializeField] private AudioClip ac_bgm;
    [SerializeField] private Stage tutoStage;

    /// <summary>
    /// Becomes true once a nickname exists, either from saved data in Start or after the prompt
    /// chain completes.
    /// </summary>
    private bool isNicknameSetted;
    /// <summary>
    /// Set by the first room attempt and never cleared in this class, so only one attempt can run.
    /// </summary>
    private bool isGameStarted;
    /// <summary>
    /// True while any step of the nickname prompt chain is open; every cancel handler clears it
    /// again.
    /// </summary>
    private bool isNicknamePopupShown;
    /// <summary>
    /// Only assigned in SelectGameMode; Update reactivates it if the player closes it before a game
    /// starts.
    /// </summary>
    GameObject go_modeSelectPopup;
    [SerializeField] private float bgmVol = 0.3f;

    public enum Type
    {
        SelectGameMode, SelectStage, AutoConnect, Sandbox
    }

    /// <summary>
    /// Filled only when type is SelectStage; otherwise it stays null.
    /// </summary>
    private List<Stage> stages;

    private void Awake()
    {
        // Awake runs before Start, so this choice controls both the wait loop in Start and which
        // branch ConnectToServer takes.
        if (Application.internetReachability == NetworkReachability.NotReachable) //인터넷 체크
        {
            PhotonNetwork.offlineMode = true;
            Jui.ins.ShowToast(Jui.Type.Error, JLang.Get("Internet not connected. Proceed in offline mode.", "인터넷이 연결되지 않았습니다. 오프라인 모드로 진행됩니다."), 3f, true, true);
            txt_connectState.text = JLang.Get("Offline mode", "오프라인 모드");
        }
        else
        {
            // This text only reflects PUN's state at load; ConnectToServer and OnJoinedLobby
            // overwrite it later.
            if (PhotonNetwork.connected)
            {
                txt_connectState.text = "Connected";
            }
            else
            {
                txt_connectState.text = "Not connected";
            }
            PhotonNetwork.offlineMode = false;
        }
        // Kept hidden until OnJoinedLobby slides it in for AutoConnect.
        rt_autoConnectPopup.gameObject.SetActive(false);
    }

    private IEnumerator Start()
    {
        // Disabling the component stops Update from reacting to clicks until Start has set up the
        // nickname prompt or the connection.
        enabled = false;

        // Stored best-region codes kr, au, jp and in are rewritten to asia, and usw, sa and cae to
        // us; any other value is left unchanged.
        switch (PlayerPrefs.GetString("PUNCloudBestRegion"))
        {
            case "kr":
            case "au":
            case "jp":
            case "in":
                PlayerPrefs.SetString("PUNCloudBestRegion", "asia");
                break;
            case "usw":
            case "sa":
            case "cae":
                PlayerPrefs.SetString("PUNCloudBestRegion", "us");
                break;
            default:
                break;
        }
        txt_title.text = App.ins.gameName;
        txt_version.text = "Ver." + App.ins.version;

        // The scene's first BGM source is repurposed for the title track, and the first ambient
        // source is silenced.
        SceneControl.ins.r.aSources_bgm[0].clip = ac_bgm;
        SceneControl.ins.r.aSources_bgm[0].volume = bgmVol;
        SceneControl.ins.r.aSources_bgm[0].Play();
        SceneControl.ins.r.aSources_ambient[0].Stop();
        
        // Unless Awake chose offline mode, Start waits here while there is no network, so nickname
        // prompt and connection only begin once reachability returns.
        if (!PhotonNetwork.offlineMode && NetworkReachability.NotReachable == Application.internetReachability)
        {
            SceneControl.ins.ToggleLodingUiMini(true, JLang.Get("Network not connected. Please check network connection.",
                                                                                                                        "네트워크에 연결되어 있지않습니다. 연결상태를 확인해 주세요."));
        }
        while (!PhotonNetwork.offlineMode && NetworkReachability.NotReachable == Application.internetReachability)
        {
            yield return null;
        }

        SceneControl.ins.ToggleLodingUiMini(false, string.Empty);
        if (Application.platform == RuntimePlatform.Android)
        {
            SceneControl.ins.ToggleLodingUiMini(false, string.Empty);
        }
        // The profile panel may not exist in this scene, hence the check.
        if (UiUserProfile.ins)
        {
            UiUserProfile.ins.UpdateUi();
        }

        // For SelectStage the stages are loaded one frame later, before ConnectToServer is called;
        // OnJoinedLobby, which offline mode calls at once, passes this list to UiStageSelect.
        if (type == Type.SelectStage)
        {
            yield return null;
            stages = Resources.LoadAll<Stage>("Stages").ToList();
        }

        // An empty, null or not yet initialised nickname means first run: prompt for one before
        // connecting; otherwise connect right away.
        if (User.ins.csd.nick == null || User.ins.csd.nick == string.Empty || User.ins.csd.nick == "notInit")
        {
            ShowNickNamePopup();
        }
        else
        {
            isNicknameSetted = true;
            ConnectToServer();
        }

        enabled = true;
    }
    private void Update()
    {
        // Only clicks that do not land on a UI element count, so buttons and popups keep their own
        // handling.
        if (Input.GetMouseButtonDown(0) && !UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
        {
            // A click before a nickname exists reopens the prompt, unless the prompt is already
            // showing.
            if (!isNicknameSetted && !isNicknamePopupShown)
            {
                ShowNickNamePopup();
            }

            else
            {
                switch (type)
                {
                    case Type.SelectGameMode:
                        break;
                    case Type.SelectStage:
                        // The stage selector only opens once PUN is inside a lobby and no nickname
                        // prompt is active.
                        if (PhotonNetwork.insideLobby && isNicknameSetted && !isNicknamePopupShown)
                        {
                            if (UiStageSelect.ins && !UiStageSelect.ins.isOn)
                            {
                                UiStageSelect.ins.Toggle(true);
                            }
                        }
                        break;
                    case Type.AutoConnect:
                        break;
                    default:
                        break;
                }

                // Applies to every type once the nickname step is past, but go_modeSelectPopup is
                // only set in SelectGameMode.
                if (!isGameStarted && go_modeSelectPopup && !go_modeSelectPopup.activeSelf)
                {
                    go_modeSelectPopup.SetActive(true);
                }
            }
        }
    }

    private void ShowNickNamePopup()
    {
        // Set before the popup opens, so a click in the same frame cannot trigger a second prompt
        // from Update.
        isNicknamePopupShown = true;
        string en = "Nickname please";
        string ko = "닉네임을 입력하세요.";
        // Three steps follow: text input, then a yes/no confirmation of the entered name, then an
        // OK notice. Only the final OK saves the nickname.
        Jui.ins.ShowInputField(JLang.Get(en, ko), InputField.ContentType.Name, 2, 16, delegate (string _str)
        {
            en = "Confirm '" + _str + "' as a nickname?";
            ko = _str + "을 닉네임으로 사용하시겠습니까?";
            Jui.ins.ShowPopupYesNo(JLang.Get(en, ko), delegate
            {
                en = "Game data will be saved only in this device at current version.";
                ko = "현재 버전에서 데이터는 해당 기기에만 저장됩니다.";
                Jui.ins.Show_popupOk(JLang.Get(en, ko), delegate
                {
                    // Level is reset to 1 with the new nickname, and both save blobs are written
                    // before connecting.
                    isNicknameSetted = true;
                    isNicknamePopupShown = false;
                    User.ins.csd.nick = _str;
                    User.ins.csd.lv = 1;
                    User.ins.SaveAllAndSync();
                    ConnectToServer();
                    if (UiUserProfile.ins)
                    {
                        UiUserProfile.ins.UpdateUi();
                    }
                });
            }, delegate
            {
                isNicknamePopupShown = false;
            });

        }, delegate
        {
            isNicknamePopupShown = false;
        });
    }

    private void ConnectToServer()
    {
        // Set before connecting, so PUN joins the lobby by itself and then raises OnJoinedLobby.
        PhotonNetwork.autoJoinLobby = true;
        // Offline there is no server round trip, so the lobby step runs at once.
        if (PhotonNetwork.offlineMode)
        {
            OnJoinedLobby();
        }
        else
        {
            // The app id and version string are chosen together. PUN separates players by version
            // string, so test and main clients never meet.
            if (App.ins.isUsePhotonServerAsTest)
            {
                PhotonNetwork.PhotonServerSettings.AppID = App.ins.photonAppId_test;
                PhotonNetwork.ConnectUsingSettings(App.ins.gameName + "_test");
            }
            else
            {
                PhotonNetwork.PhotonServerSettings.AppID = App.ins.photonAppId_main;
                PhotonNetwork.ConnectUsingSettings(App.ins.gameName);
            }
            SceneControl.ins.ToggleLodingUiMini(true, JLang.Get("Connecting", "서버에 접속중입니다."));
            txt_connectState.text = JLang.Get("Connecting", "접속중"); ;
        }
    }
    /// <summary>
    /// Runs either from ConnectToServer in offline mode or from PUN after the lobby is joined.
    /// </summary>
    private void OnJoinedLobby()
    {
        if (PhotonNetwork.offlineMode)
        {
            txt_connectState.text = JLang.Get("Offline mode", "오프라인 모드");
        }
        else
        {
            // For example, with cloud region "eu" and the main server, the text reads "Connected :
            // EU - " followed by the game name and "_mainServer".
            txt_connectState.text = JLang.Get("Connected : ", "접속완료 : ") + PhotonNetwork.CloudRegion.ToString().ToUpper() + " - " + App.ins.gameName;
            if (App.ins.isUsePhotonServerAsTest)
            {
                txt_connectState.text += "_testServer";
            }
            else
            {
                txt_connectState.text += "_mainServer";
            }
        }
        SceneControl.ins.ToggleLodingUiMini(false, string.Empty);

        // Other players in rooms see this nickname.
        PhotonNetwork.player.NickName = User.ins.csd.nick;
        switch (type)
        {
            case Type.SelectGameMode:
                List<string> strs = new List<string>()
                {
                    JLang.Get("Team death match","팀 데스매치"),
                    JLang.Get("Death match","데스매치")
                };
                // Both modes are offered as enabled. Each button starts a room attempt with a null
                // stage path, so the first stage in use for that mode is used.
                List<bool> isOns = new List<bool>() { true, true };
                List<UnityEngine.Events.UnityAction> actions = new List<UnityEngine.Events.UnityAction>();
                actions.Add(delegate { StartCoroutine(IEnum_tryConnectToGameRoom(Stage.Mode.TeamDeathMatch, null)); });
                actions.Add(delegate { StartCoroutine(IEnum_tryConnectToGameRoom(Stage.Mode.DeathMatch, null)); });
                // Kept so that Update can show the popup again after it is dismissed.
                go_modeSelectPopup = Jui.ins.Show_selectPopup(JLang.Get("Select a game mode.", "게임모드를 선택하세요."),
                                                                strs, isOns, actions, 600, false);
                break;

            case Type.SelectStage:
                // Passes the list Start loaded from Resources/Stages.
                UiStageSelect.ins.ToggleOn(stages);

                break;
            case Type.AutoConnect:
                rt_autoConnectPopup.gameObject.SetActive(true);
                CanvasGroup cg = rt_autoConnectPopup.GetComponent<CanvasGroup>();
                // Over 0.3 s the panel slides in from x = -1000 to 0 while fading from alpha 0 to
                // 1. At an eased t of 0.5 it sits at x = -500 with alpha 0.5.
                LeanTween.value(gameObject, delegate (float t)
                {
                    rt_autoConnectPopup.anchoredPosition = new Vector2(Mathf.Lerp(-1000, 0, t), 0);
                    cg.alpha = Mathf.Lerp(0, 1, t);
                }, 0f, 1f, 0.3f).setEaseOutQuint();
                break;
            default:
                break;
        }
    }

    public void OnStageSelected(Stage _stage)
    {
        Debug.Log("AltaVan : " + _stage.sceneName);
        // Uses the stage's own mode and its path, so the lookup below matches by name.
        StartCoroutine(IEnum_tryConnectToGameRoom(_stage.mode, _stage.path));
    }

    IEnumerator IEnum_tryConnectToGameRoom(Stage.Mode _mode, string _stagePath)
    {
        // Taps made after the first attempt do nothing, because isGameStarted stays true for the
        // rest of the scene.
        if (!isGameStarted)
        {
            isGameStarted = true;
            SceneControl.ins.ToggleFadeScreen(true);
            SceneControl.ins.ToggleLodingUiMini(true, JLang.Get("Loading...", "로딩중..."));
            // One second under the fade and loading text before the search begins.
            yield return new WaitForSeconds(1f);

            // Mode buttons pass a null stage path: then the first stage in use of that mode is taken.
            SceneControl.StageInfo _stage = SceneControl.ins.stageInfos.Find(delegate (SceneControl.StageInfo x) { return _stagePath == null ? x.isUseInThisGame && x.mode == _mode : x.name == _stagePath; });

            switch (_stage.mode)
            {
                case Stage.Mode.Tutorial:
                    SceneControl.ins.stage = _stage;
                    // The tutorial drops the PUN connection and switches to offline mode before
                    // loading its scene.
                    PhotonNetwork.Disconnect();
                    PhotonNetwork.offlineMode = true;
                    SceneControl.ins.ChangeScene(_stage.sceneName, true, false, TextAnchor.UpperRight, GADBannerSize.SMART_BANNER, 0);
                    break;
                default:
                    // Cleared so the room name from any earlier search is not reused when no room
                    // matches.
                    SceneControl.ins.photonRoomName = string.Empty;
                    SceneControl.ins.ToggleLodingUiMini(true, JLang.Get("Serching a game room...", "게임룸을 찾고 있습니다."));

                    RoomInfo room = null;

                    float highestVersionInServer = 0f;

                    // Counts down from 5, so the room list is polled at most five times, one
                    // second apart.
                    float tryCnt = 5;
                    while (tryCnt > 0)
                    {
                        var rooms = PhotonNetwork.GetRoomList();

                        for (int i = 0; i < rooms.Length; i++)
                        {
                            // Every listed room must carry stage, mode and version custom
                            // properties of these types, or the casts fail.
                            String stageName_ = (String)rooms[i].CustomProperties["stage"];

                            Stage.Mode mode_ = (Stage.Mode)rooms[i].CustomProperties["mode"];

                            float version_ = (float)rooms[i].CustomProperties["version"];

                            // The highest version is gathered across all rooms and all polls,
                            // including rooms that do not match.
                            if (version_ > highestVersionInServer)
                            {
                                highestVersionInServer = version_;
                            }

                            // A room qualifies only if it is open, not full, and uses the same
                            // stage, the same mode and exactly this app version.
                            if (rooms[i].IsOpen &&
                                rooms[i].PlayerCount < rooms[i].MaxPlayers &&
                                (stageName_ == _stage.name) && //맵
                                (mode_ == _mode) &&
                                (version_ == App.ins.version))
                            {
                                room = rooms[i];
                                // On a match, both the stage and the room name come from the room,
                                // and the inner loop stops at the first hit.
                                SceneControl.ins.stage = SceneControl.ins.stageInfos.Find(delegate (SceneControl.StageInfo x) { return x.name == stageName_; });
                                SceneControl.ins.photonRoomName = room.Name;
                                print(SceneControl.ins.photonRoomName);
                                break;
                            }
                        }

                        if (room != null)
                        {
                            break;
                        }

                        tryCnt--;
                        yield return new WaitForSeconds(1f);
                    }

                    // With no match, the chosen stage is used and photonRoomName stays empty.
                    if (room == null)
                    {
                        SceneControl.ins.stage = _stage;
                    }

                    // For example, app version 1.2 with rooms at 1.2 and 1.3 shows the update
                    // popup even when a 1.2 room matched. No scene change follows, and
                    // isGameStarted stays true.
                    if (highestVersionInServer > App.ins.version)
                    {
                        string en = "Please Update new version. Press OK and proceed.\n(There are " + PhotonNetwork.countOfPlayers + "players online.)";
                        string ko = "최신버전이 있습니다. 확인을 누르면 업데이트 페이지로 연결합니다.\n(현재 " + PhotonNetwork.countOfPlayers + "명의 플레이어가 게임중입니다.)";
                        Jui.ins.Show_popupOk(JLang.Get(en, ko), () => { Application.OpenURL(App.ins.marketUrl); });
                    }
                    else
                    {
                        SceneControl.ins.ChangeScene(SceneControl.ins.stage.sceneName, true, false, TextAnchor.UpperRight, GADBannerSize.SMART_BANNER, 0);
                    }

                    break;
            }
        }
    }

    public void OnClick_tutorial()
    {
        // The tutorial is found by its stage path, and its mode routes the attempt to the offline
        // branch.
        StartCoroutine(IEnum_tryConnectToGameRoom(Stage.Mode.Tutorial, tutoStage.path));
    }

    public void OnClick_changeCharacter()
    {
        PawnSelector.ins.ShowPawnSelect(PawnSelector.Mode.Select, User.ins.s.pawnSs);
    }

    public void OnClick_ranking()
    {
        App.ins.ShowLeaderBoards();
    }

    public void OnClick_changeSkin()
    {
        SkinChanger.ins.ToggleOn();
    }

    public void OnClick_quickStart()
    {
    }

    public void OnClick_quit()
    {
        Application.Quit();
    }
}
