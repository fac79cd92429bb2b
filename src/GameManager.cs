/*
 * Runs one networked match as a scene singleton. Start loads the stage prefab, joins or creates a
 * Photon room and precomputes modePhotonTs, the offset on the shared clock at which each match
 * State begins. OnJoinedRoom then fills actsByPhotonT with timed acts for the stage mode. Update
 * advances photonT (counted by the master client, eased toward the master's streamed value
 * elsewhere) and, once a second, runs the act at actIdx when its time has come; each act changes
 * state, drives UI and usually increments actIdx. Spawn, death and destroy callbacks keep ctrls,
 * aliveCtrls and exposedCtrls in step, master-only coroutines add bots and wave creatures, and
 * RPCs share wave index, creature counts, records and relic hp, while OnRoundReset rewinds actIdx
 * and photonT so the timeline replays.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ExitGames.Client.Photon;
using Sirenix.OdinInspector;
using Newtonsoft.Json;

/// <summary>
/// Most hooks are virtual so a derived manager can change one mode's flow, while the timeline
/// machinery (actsByPhotonT, actIdx, photonT) stays shared; other components reach the manager
/// through the static ins.
/// </summary>
public class GameManager : SerializedMonoBehaviour {
    #region Definition
    public enum CamMode {
        Fps, Tps, TopDown, SideScroller
    }
    public enum CtrlType {
        humanFps, bike2D
    }
    /// <summary>
    /// Match phases; stateInfos lists them per mode with durations, Start turns those into start
    /// times in modePhotonTs, and each timed act sets state to one of them and passes it on to
    /// ctrls.
    /// </summary>
    public enum State {
        Waiting, Ready, Playing, Finish
    }
    /// <summary>
    /// Set by the wave logic when every player dies, when the last wave is cleared or when a
    /// faction's relics all fall, and read by the Wave Finish act to choose the success or failure
    /// panel.
    /// </summary>
    public enum Result {
        WinTdm, LoseTdm, WinSurvive, LoseSurvive, WinRelic, LoseRelic
    }
    /// <summary>
    /// Entry of the shared records list; it travels as JSON through Rpc_registRecord and
    /// Rpc_syncRecord.
    /// </summary>
    [Serializable]public class Record {
        public int ownerPId;
        public float record;
    }
    /// <summary>
    /// One step of a mode's timeline: the state lasts duration seconds before the next listed state
    /// starts, so the last entry's duration is never added up in Start.
    /// </summary>
    [Serializable]public class StateInfo {
        public State state;
        public float duration;
    }
    [Serializable]public class UiControlInfo {
        public CtrlType type;
        public UiControl ui;
    }
    /// <summary>
    /// A timed step: Update calls act once photonT reaches t, and act itself must increment actIdx
    /// for the following step to be considered.
    /// </summary>
    [Serializable]public class ActByPhotonT {
        public float t;
        public Action act;
    }
    #endregion
    #region Fields
    /// <summary>
    /// Set in Awake, so the most recently woken GameManager is the one every other component
    /// reaches.
    /// </summary>
    public static GameManager ins;

    /// <summary>
    /// Current match phase; set by the timed acts and the Tutorial setup, handed to each ctrl's
    /// OnGameStateChaged, and checked by the spawn coroutines and player list refreshes.
    /// </summary>
    public State state;
    public Result result;
    public UiGamePopups uiGamePopup;
    [SerializeField] UiTdmResult uiTdmResult;
    public List<UiControlInfo> uiCtrls;
    /// <summary>
    /// Keyed by stage mode; Start indexes it with Stage.ins.mode directly, so any mode played needs
    /// an entry or the lookup throws KeyNotFoundException.
    /// </summary>
    [SerializeField] Dictionary<Stage.Mode, UiGameMainUi> uiGameMains;
    /// <summary>
    /// Per-mode state durations; modePhotonTs is built only from the entry of the current mode, and
    /// the timelines in OnJoinedRoom read modePhotonTs, so those modes need an entry here.
    /// </summary>
    [SerializeField] Dictionary<Stage.Mode, List<StateInfo>> stateInfos;
    /// <summary>
    /// Replaced as a whole by each Rpc_syncRecord, so every client ends up holding the same list.
    /// </summary>
    [HideInInspector] public List<Record> records = new List<Record>();
    /// <summary>
    /// Pool of dead creatures; IEnum_waveCreatures takes one with a matching path and respawns it
    /// before it instantiates a new object.
    /// </summary>
    [HideInInspector] public List<Controllable> deadCreatures;
    /// <summary>
    /// Assigned by SpawnLocalCtrl (and the Wave act); OnCtrlDie compares against it to tell this
    /// client's own death from others.
    /// </summary>
    [HideInInspector] public Controllable localCtrl;
    [HideInInspector] public PhotonView pView;

    /// <summary>
    /// Match clock in seconds; -1 marks a round that has not started, so counting up from it
    /// reaches the t = 0 act about one second after Update starts ticking.
    /// </summary>
    public float photonT = -1f;
    /// <summary>
    /// Ctrls that have spawned and not yet died; death removes them here but leaves them in ctrls,
    /// so a later respawn counts as a respawn rather than a new player.
    /// </summary>
    protected List<Controllable> aliveCtrls = new List<Controllable>();
    /// <summary>
    /// Every registered ctrl until it is destroyed; bot counts, team balance and the master's
    /// cleanup loops read this list.
    /// </summary>
    protected List<Controllable> ctrls = new List<Controllable>();
    /// <summary>
    /// The subset of ctrls with isExposed set; non-exposed ctrls are counted as wave creatures
    /// instead of as players.
    /// </summary>
    [SerializeField] List<Controllable> exposedCtrls = new List<Controllable>();
    /// <summary>
    /// Scene actors registered through OnSceneActorSpawn; the Tutorial setup tells each of them the
    /// new state.
    /// </summary>
    protected List<Actor> sceneActorInss = new List<Actor>();
    /// <summary>
    /// Ordered timeline for the current mode; entries are appended in rising t order and actIdx
    /// walks through them.
    /// </summary>
    protected List<ActByPhotonT> actsByPhotonT = new List<ActByPhotonT>();
    /// <summary>
    /// Master list of bot names; each battle royale round copies it into aiNames_ so names drawn
    /// there can be removed without touching this list.
    /// </summary>
    protected List<string> aiNames = new List<string>()
        {"잠온다구", "Xn2834", "SleepyGuy", "DDCross", "HondaX", "EvilMind", "MadeInMe",
         "AI382", "솔져76", "PusanFoever", "강남오빠", "DGirl", "Droian", "XXX",
         "deado", "WTF", "OxO", "China No1", "North wind", "棉花", "花火21",
         "토르비용", "Kai", "fox211"};/** <p>AI 봇들 이름 리스트</p> */
    /// <summary>
    /// Working copy for one round; SpawnAiCtrl removes each name it draws so no two bots in a round
    /// share a name.
    /// </summary>
    protected List<string> aiNames_;

    /// <summary>
    /// Start time of each state on the photonT clock. Example: durations Waiting 30, Ready 20,
    /// Playing 300 give Waiting 0, Ready 30, Playing 50, Finish 350.
    /// </summary>
    protected Dictionary<State, float> modePhotonTs;
    /// <summary>
    /// The single repeating UI ticker; acts stop the old one before starting a new one so only one
    /// countdown writes to the screen.
    /// </summary>
    protected Coroutine corUpdateAction;
    
    /// <summary>
    /// Seconds since the last timeline check; starting at 1 makes the very first Update after
    /// enabling run the check at once.
    /// </summary>
    float t = 1f;
    /// <summary>
    /// Index into actsByPhotonT of the next act to run; reset to 0 by Rpc_resetRound and by wave
    /// advancement.
    /// </summary>
    int actIdx;
    int waveCntTotal;
    int creatureCntTotal;
    int creatureCntSpawned;
    int creatureCntKilled;
    /// <summary>
    /// Per-creature counts for the current wave, indexed like Stage.ins.waves[waveIdx].creatures;
    /// replaced on every client by Rpc_snycCreatureCnts.
    /// </summary>
    int[] creatureCntsSpawned;
    int[] creatureCntsKilled;
    /// <summary>
    /// On the master every write is sent to all clients, including waveIdx++; the RPC handler
    /// writes back only on non-masters, and their writes do not resend, so no echo loop forms.
    /// </summary>
    int waveIdx {
        get { return waveIdx__; }
        set {
            waveIdx__ = value;

            if (PhotonNetwork.isMasterClient) {
                pView.RPC("Rpc_syncWaveIdx", PhotonTargets.All, waveIdx);
            }
        }
    }
    int waveIdx__; /** <p>웨이브 목록의 인덱스</p> */

    /// <summary>
    /// Last photonT value streamed from the owner; Update on non-masters eases photonT toward it.
    /// </summary>
    float latestCorrectPhotonT;
    /// <summary>
    /// photonT at the moment the last stream value arrived, the starting point of that easing.
    /// </summary>
    float onUpdatePhotonT;
    /// <summary>
    /// Easing progress from onUpdatePhotonT to latestCorrectPhotonT, reset to 0 on each received
    /// value.
    /// </summary>
    float fraction;

    UiGameMainUi uiGameMain;
    #endregion

    #region Unity Events
    /// <summary>
    /// On platforms other than Windows editor and player, a master client that loses focus
    /// disconnects from Photon unless the focus loss came from an ad or from editing chat; the
    /// disconnect callback then returns to the title scene.
    /// </summary>
    void OnApplicationFocus(bool focus) {
        if (Application.platform == RuntimePlatform.WindowsEditor ||
            Application.platform == RuntimePlatform.WindowsPlayer) { return; }

        if (!focus && !App.ins.isFocusOutByAd
            && !ChatManager.ins.isOnEdit && PhotonNetwork.isMasterClient) {
            PhotonNetwork.Disconnect();
        }
    }

    /// <summary>
    /// Caches the PhotonView used for every RPC below and publishes this instance before any Start
    /// runs.
    /// </summary>
    protected virtual void Awake() {
        pView = GetComponent<PhotonView>();
        ins = this;
    }

    /// <summary>
    /// Runs as a coroutine; disabling the component first keeps Update from ticking the clock until
    /// OnJoinedRoom sets enabled back to true.
    /// </summary>
    protected virtual IEnumerator Start() {
        enabled = false;

        #region On JoinLobby
        // Outside the lobby and not offline there is nothing to wait for, so the local flag skips
        // the scene-load wait below.
        bool isSceneLoadComplete_ = false;

        if (!PhotonNetwork.insideLobby &&
            !PhotonNetwork.offlineMode) { isSceneLoadComplete_ = true; }
            
        // Polls once per frame until SceneControl reports the scene load complete.
        while (!isSceneLoadComplete_ && !SceneControl.ins.isSceneLoadComplete) {
            yield return null;
        }

        // Replaces any stage already in the scene with the prefab named by the selected stage,
        // loaded from the Stages resources folder.
        if (SceneControl.ins.stage != null &&
            SceneControl.ins.stage.name != string.Empty) {
            
            if (Stage.ins) { Destroy(Stage.ins.gameObject); }
            Instantiate(Resources.Load<GameObject>(
                "Stages/" + SceneControl.ins.stage.name));
        }

        yield return new WaitForSeconds(.5f);

        // In the lobby the player either creates a fresh room, when no room name was chosen, or
        // joins the named one.
        if (PhotonNetwork.insideLobby) {
            if (SceneControl.ins.photonRoomName == string.Empty) {
                SceneControl.ins.ToggleLodingUiMini(true,
                    JLang.Get("Creating a game room",
                              "게임룸을 생성중입니다."));

                // MaxPlayers is a byte, so the stage's player count is truncated to 0–255 by this
                // cast.
                var ops_ = new RoomOptions() {
                    MaxPlayers = (byte)Stage.ins.maxPlayerCnt
                };

                ExitGames.Client.Photon.Hashtable hashtable_ =
                    new ExitGames.Client.Photon.Hashtable();
                // aScore and rScore hold team scores that OnCtrlDie increments; only stage, mode,
                // version and isTest are listed for the lobby so lobby room lists can filter on
                // them.
                hashtable_.Add("stage", SceneControl.ins.stage.name);
                hashtable_.Add("mode", SceneControl.ins.stage.mode);
                hashtable_.Add("version", App.ins.version);
                hashtable_.Add("aScore", 0);
                hashtable_.Add("rScore", 0);
                hashtable_.Add("isTest", false);

                ops_.CustomRoomProperties = hashtable_;
                ops_.CustomRoomPropertiesForLobby =
                    new string[] { "stage", "mode", "version", "isTest" };
                ops_.IsVisible = true;
                ops_.IsOpen = true;
                
                // The room name is a random float turned into text.
                PhotonNetwork.CreateRoom(
                    UnityEngine.Random.Range(0f, 9999999f).ToString(),
                    ops_, TypedLobby.Default);

            } else {
                PhotonNetwork.JoinRoom(SceneControl.ins.photonRoomName);
            }

        } else {
            // Offline mode runs the lobby handler directly, which looks for or creates a room
            // without a server.
            if (PhotonNetwork.offlineMode) {
                OnJoinedLobby();
                SceneControl.ins.ToggleLodingUiMini(true,
                    JLang.Get("Connecting a game room (Offline mode)",
                            "게임룸에 접속중입니다. (오프라인 모드)"));

            } else {
                // ConnectUsingSettings takes the game version string, and Photon only matches
                // clients with the same string, so the _test suffix keeps test connections apart;
                // autoJoinLobby makes the OnJoinedLobby callback follow the connect.
                PhotonNetwork.autoJoinLobby = true;
                
                if (App.ins.isUsePhotonServerAsTest) {
                    PhotonNetwork.ConnectUsingSettings(
                        App.ins.gameName + "_test");
                } else {
                    PhotonNetwork.ConnectUsingSettings(App.ins.gameName);
                }

                SceneControl.ins.ToggleLodingUiMini(true,
                    JLang.Get("Connecting a game room",
                              "게임룸에 접속중입니다."));
            }
        }
        #endregion

        #region Sound
        // Audio source 0 plays the stage's music and source 1 its ambient loop, so SceneControl
        // needs at least two sources.
        SceneControl.ins.aSources[0].clip = Stage.ins.sound_bgm.aClip;
        SceneControl.ins.aSources[0].volume = Stage.ins.sound_bgm.vol;
        SceneControl.ins.aSources[0].Play();

        SceneControl.ins.aSources[1].clip = Stage.ins.sound_ambient.aClip;
        SceneControl.ins.aSources[1].volume = Stage.ins.sound_ambient.vol;
        SceneControl.ins.aSources[1].Play();
        #endregion

        // Only the main UI of the current mode is switched on.
        uiGameMain = uiGameMains[Stage.ins.mode];
        uiGameMain.gameObject.SetActive(true);

        // Builds start times by summing the durations of all earlier entries: the first state
        // starts at 0 and each later one at the running total, so states must not repeat or Add
        // throws.
        if (stateInfos.ContainsKey(Stage.ins.mode)) {
            var infos = stateInfos[Stage.ins.mode];
            modePhotonTs = new Dictionary<State, float>();
            var accDur_ = 0f;

            for (var i = 0; i < infos.Count; i++) {
                var info = infos[i];

                if (i == 0) {
                    modePhotonTs.Add(info.state, 0f);

                } else {
                    accDur_ += infos[i - 1].duration;
                    modePhotonTs.Add(info.state, accDur_);
                }
            }
        }
    }

    /// <summary>
    /// Nothing ticks until the client is in a room, or in offline mode.
    /// </summary>
    protected virtual void Update() {
        if (!PhotonNetwork.offlineMode && !PhotonNetwork.inRoom) { return; }

        if (Input.GetKeyDown(KeyCode.Escape)) {
            UiPlayerList.ins.Toggle();
        }

        // The master advances the clock in real time; other clients add 0.1 to fraction each
        // frame, and Mathf.Lerp clamps it, so ten frames after a stream update photonT equals the
        // master's value and then holds until the next one.
        if (PhotonNetwork.isMasterClient) {
            photonT += Time.deltaTime;
        } else {
            fraction += .1f;
            photonT = Mathf.Lerp(onUpdatePhotonT, latestCorrectPhotonT, fraction);
        }

        // The timeline is checked about once a second, so at most one act runs per second; if
        // photonT jumps past three act times, they run one after another over three seconds.
        t += Time.deltaTime;

        if (t > 1f) {
            t = 0f;
            // Only the act at actIdx is tested; when an act does not increment actIdx, it runs
            // again every second for as long as photonT stays at or past its t.
            if (actsByPhotonT.Count > 0 && photonT >= actsByPhotonT[actIdx].t) {
                actsByPhotonT[actIdx].act();
            }
        }
    }
    #endregion

    #region Virtual Methods

    /// <returns>씬에 있는 모든 Controllable</returns>
    public virtual List<Controllable> GetCtrls() { return ctrls; }

    /// <returns>씬에 있는 노출된 Controllable</returns>
    public virtual List<Controllable> GetExposedCtrls() {
        return exposedCtrls;
    }

    /// <returns>씬에 살아있는 Controllable</returns>
    public virtual List<Controllable> GetAliveCtrls() { return aliveCtrls; }

    /// <summary>
    /// Registers a spawned or respawned ctrl, updates the scoreboard, counts creatures, switches
    /// the local camera and UI when the ctrl is this client's, and tells the ctrl the current
    /// state.
    /// </summary>
    public virtual void OnCtrlSpawn(Controllable _ctrl) {
        #region Regist In GameManager
        if (!aliveCtrls.Contains(_ctrl)) { aliveCtrls.Add(_ctrl); }

        // A ctrl already in ctrls is a respawn, so the scoreboard gets OnPlayerSpawn instead of
        // OnPlayerAdded.
        if (!ctrls.Contains(_ctrl)) {
            ctrls.Add(_ctrl);

            if (UiMiniScore.ins && _ctrl.isExposed) {
                UiMiniScore.ins.OnPlayerAdded(_ctrl);
            }

        } else {
            if (UiMiniScore.ins && _ctrl.isExposed) {
                UiMiniScore.ins.OnPlayerSpawn(_ctrl);
            }
        }

        if (_ctrl.isExposed) {
            if (!exposedCtrls.Contains(_ctrl)) { exposedCtrls.Add(_ctrl); }
        
        } else {
            // Only the master counts creature spawns, by finding the creature's slot in the
            // current wave through its path, and then sends both count arrays to every client;
            // each non-exposed ctrl's path must appear in the current wave's creature list.
            if (PhotonNetwork.isMasterClient) {
                var creatureIdx_ = Stage.ins.waves[waveIdx].creatures.FindIndex(
                    x => x.path == _ctrl.path);

                creatureCntsSpawned[creatureIdx_]++;
                pView.RPC("Rpc_snycCreatureCnts", PhotonTargets.All,
                    creatureCntsSpawned, creatureCntsKilled);
            }
        }
        #endregion

        #region If Local
        // For this client's own ctrl: hands over the camera from the scene and free cameras to the
        // control UI, rechecks quests and registers each stage mini quest.
        if (_ctrl.isLocal) {
            SceneBase.ins.OnLocalCtrlSpawned(_ctrl);
            SceneBase.ins.ToggleSceneCamOff(null);
            UiControl.ins.Toggle(true);
            UiControl.ins.curCam.cam.gameObject.SetActive(true);
            FreeCam.ins.ToggleOff(_ctrl);

            FindObjectOfType<QuestManager>().CheckQuest();

            if (Stage.ins.miniQuests != null) {
                for (int i = 0; i < Stage.ins.miniQuests.Count; i++) {
                    Stage.ins.miniQuests[i].OnRegist();
                }
            }
        }
        #endregion

        #region Player List UI
        // The player list is refreshed only while it is shown and the round has not finished.
        if (UiPlayerList.ins != null
            && UiPlayerList.ins.enabled && state != State.Finish) {

            UiPlayerList.ins.UpdateUI();
        }
        #endregion

        // Tells the ctrl the current state so that one spawning mid-round starts in the right
        // phase, then runs the mode's survivor logic.
        _ctrl.OnGameStateChaged(state);
        OnCtrlsChanged(_ctrl);
    }

    /// <summary>
    /// Handles a death: removes the ctrl from aliveCtrls, applies the mode's scoring and camera
    /// rules, counts killed creatures and posts a kill line in chat.
    /// </summary>
    public virtual void OnCtrlDie(
        Controllable _ctrl, Controllable _killer) {
        
        aliveCtrls.Remove(_ctrl);
        OnCtrlsChanged(_ctrl);
        
        #region if expoesed
        if (_ctrl.isExposed) {
            if (_ctrl.isLocal) {
                if (UiCompass.ins) { UiCompass.ins.Toggle(false); }
                if (UiAlarm.ins) { UiAlarm.ins.Toggle(false); }
            }

            // Both deathmatch modes share the team scoring path, through the aScore and rScore
            // room properties.
            switch (Stage.ins.mode) {
                case Stage.Mode.DeathMatch:
                case Stage.Mode.TeamDeathMatch:
                    #region TeamDeathMatch
                    // Only the client whose own localCtrl died changes the score, so each death of
                    // a player is reported once by that player's client; deaths of other ctrls,
                    // bots included, add nothing here.
                    if (_ctrl == localCtrl) {
                        // A death in faction A adds a point to rScore and a death in faction R
                        // adds one to aScore, each read from the room properties, incremented and
                        // written back.
                        switch (_ctrl.faction) {
                            case Faction.A:
                                var rScore_ = (int)PhotonNetwork.room.CustomProperties["rScore"] + 1;

                                PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable() {
                                    { "rScore", rScore_ }
                                }, null, false);
                                break;

                            case Faction.R:
                                var aScore_ = (int)PhotonNetwork.room.CustomProperties["aScore"] + 1;

                                PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable() {
                                    { "aScore", aScore_ }
                                }, null, false);
                                break;
                        }

                        // The dead local player watches the killer through the free camera after 5
                        // seconds and respawns after 10; every other dead ctrl is respawned by
                        // this client after 15 seconds.
                        LeanTween.delayedCall(gameObject, 5f, () => {
                            FreeCam.ins.ToggleOn(FreeCam.Mode.KillerCam, _killer);
                        });

                        LeanTween.delayedCall(gameObject, 10f, () => {
                            FreeCam.ins.ToggleOff(_ctrl);
                            _ctrl.Respawn();
                        });

                    } else {
                        LeanTween.delayedCall(gameObject, 15f, () => {
                            _ctrl.Respawn();
                        });
                    }
                    #endregion
                    break;

                case Stage.Mode.Wave:
                    #region Wave
                    // Picks a random surviving player as the one to watch.
                    var aliveExposedCtrls_ = aliveCtrls.FindAll(x => x.isExposed);

                    #region if AliveCtrls > 0
                    if (aliveExposedCtrls_.Count > 0) {
                        var aliveCtrl_ = aliveExposedCtrls_[UnityEngine.Random.Range(0, aliveExposedCtrls_.Count)];
                        var aRank_ = ((Pawn)aliveCtrl_).s.rank;
                        var aLv_ = ((Pawn)aliveCtrl_).s.l;

                        // When this client's ctrl died, the camera follows the chosen survivor
                        // after 5 seconds; when someone else died while this client is already
                        // dead, the camera moves over only if it has no target or its target has
                        // also died.
                        if (_ctrl == localCtrl) {
                            LeanTween.delayedCall(
                                gameObject, 5f, () => {
                                    FreeCam.ins.ToggleOn(
                                        FreeCam.Mode.AllyCam, aliveCtrl_);
                                }
                            );

                        } else {
                            if (localCtrl.hp.c <= 0f) {
                                if (FreeCam.ins.targetCtrl) {
                                    if (FreeCam.ins.targetCtrl.hp.c <= 0f) {
                                        FreeCam.ins.ToggleOn(
                                            FreeCam.Mode.AllyCam, aliveCtrl_);
                                    }
                                } else {
                                    FreeCam.ins.ToggleOn(
                                        FreeCam.Mode.AllyCam, aliveCtrl_);
                                }
                            }
                        }

                    #region Else if AliveCtrsl <= 0
                    } else {
                        // With no exposed player alive the round is lost: cameras go back to the
                        // scene, the result is set and the clock jumps to 9 seconds before Finish,
                        // so the Finish act follows about 9 seconds later.
                        FreeCam.ins.ToggleOff(null);
                        SceneBase.ins.ToggleSceneCamOn(null);
                        print(photonT);

                        result = Result.LoseSurvive;
                        // On non-masters Update overwrites photonT with the eased stream value on
                        // the next frame, so only the master's jump lasts and reaches the others
                        // through the stream.
                        photonT = modePhotonTs[State.Finish] - 9f;

                        if (corUpdateAction != null) {
                            StopCoroutine(corUpdateAction);
                        }

                        corUpdateAction = StartCoroutine(IEnum_updateAction(1f,
                            () => {
                                // Seconds left shown beside the message; right after the jump,
                                // photonT = Finish - 9 gives Finish + 1 - photonT = 10.
                                var rt_ = (int)(modePhotonTs[State.Finish] + 1f - photonT);
                                uiGamePopup.ShowMsg(
                                    JLang.Get("All players Die", "모든 플레이어가 죽었습니다.")
                                    + " (" + rt_ + ")", 0f,
                                    220f);
                            })
                        );
                    }
                    #endregion
                    #endregion
                    #endregion
                    break;
            }

            UiMiniScore.ins.OnPlayerDie(_ctrl);

        } else {
            // The master counts creature kills by the slot of the creature's path in the current
            // wave and broadcasts both arrays; that RPC also runs the wave-clear check.
            if (PhotonNetwork.isMasterClient) {
                var creatureIdx_ = Stage.ins.waves[waveIdx].creatures.FindIndex(
                    x => x.path == _ctrl.path);

                creatureCntsKilled[creatureIdx_]++;
                pView.RPC("Rpc_snycCreatureCnts", PhotonTargets.All,
                    creatureCntsSpawned, creatureCntsKilled);
            }
        }
        #endregion
        
        // With no killer the chat line reports a plain death.
        if (_killer) {
            ChatManager.ins.AddMsg("system",
                _killer.uiMarkCtrl.displayedName + " killed "
                + _ctrl.uiMarkCtrl.displayedName, ChatType.System);

        } else {
            ChatManager.ins.AddMsg("system",
                _ctrl.uiMarkCtrl.displayedName
                + " died.", ChatType.System);
        }

        #region Player List UI
        if (UiPlayerList.ins != null
            && UiPlayerList.ins.enabled && state != State.Finish) {

            UiPlayerList.ins.UpdateUI();
        }
        #endregion
    }

    /// <summary>
    /// Drops the ctrl from every list, clears UI marks when it was this client's, and removes it
    /// from the scoreboard.
    /// </summary>
    public virtual void OnCtrlDestroyed(Controllable _ctrl) {
        aliveCtrls.Remove(_ctrl);
        ctrls.Remove(_ctrl);
        OnCtrlsChanged(_ctrl);

        if (_ctrl.isExposed) { exposedCtrls.Remove(_ctrl); }

        #region Player List UI
        if (UiPlayerList.ins != null
            && UiPlayerList.ins.enabled && state != State.Finish) {

            UiPlayerList.ins.UpdateUI();
        }
        #endregion
        
        if (_ctrl.isLocal) {
            UiMarkManager.ins.DeactivateAllUiMarks();
        }

        if (UiMiniScore.ins && _ctrl.isExposed) {
            UiMiniScore.ins.OnPlayerRemoved(_ctrl);
        }
    }

    /// <summary>
    /// Only battle royale during Playing reacts: the survivor count is shown, and when one or none
    /// remain the master moves the clock to 6 seconds before Finish, the time of the end-of-round
    /// countdown act.
    /// </summary>
    protected virtual void OnCtrlsChanged(Controllable _ctrl) {
        switch (Stage.ins.mode) {
            case Stage.Mode.BattleRoyal:
                switch (state) {
                    case State.Playing:
                        Jui.ins.UpdateMainMsg(JLang.Get(
                            "Survivor : " + aliveCtrls.Count,
                            "생존자 : " + aliveCtrls.Count + "명"));

                        if (PhotonNetwork.isMasterClient) {
                            if (aliveCtrls.Count <= 1) {
                                photonT = modePhotonTs[State.Finish] - 6f;
                            }
                        }
                        break;
                }
                break;
        }
    }

    /// <summary>
    /// Kept so the Tutorial setup can pass the new state to every scene actor.
    /// </summary>
    public virtual void OnSceneActorSpawn(Actor _actor) {
        sceneActorInss.Add(_actor);
    }

    public virtual void OnSceneActorDestoryed(Actor _actor) {
        sceneActorInss.Remove(_actor);
    }

    /// <summary>
    /// Splits a fixed pot: survivors share 80 and the dead share 20. Example: with 4 alive the
    /// survivor gets 80 / 4 = 20 gold and 20 exp; with 6 ctrls and 4 alive a dead player gets 20 /
    /// 2 = 10. The equation strings show the same sum on screen.
    /// </summary>
    public virtual Reward SendRewardTo(Controllable _ctrl) {
        var result_ = new Reward();

        if (_ctrl.hp.c > 0f) {
            var aliveCnt_ = aliveCtrls.Count;
            result_.gold = 80f / aliveCnt_;
            result_.exp = 80f / aliveCnt_;
            result_.equation_gold = "80 / " + aliveCnt_ + "(생존자수) = " + result_.gold + "G";
            result_.equation_exp = "80 / " + aliveCnt_ + "(생존자수) = " + result_.exp + "Exp";
        }
        else {
            // The dead count is every registered ctrl minus the living, since the dead stay in
            // ctrls.
            var deathCnt_ = ctrls.Count - aliveCtrls.Count;
            result_.gold = 20f / deathCnt_;
            result_.exp = 20f / deathCnt_;
            result_.equation_gold = "20 / " + deathCnt_ + "(사망자수) = " + result_.gold + "G";
            result_.equation_exp = "20 / " + deathCnt_ + "(사망자수) = " + result_.exp + "Exp";
        }

        // Only this client's own reward goes into the saved user data, which is saved right away.
        if (_ctrl.isLocal) {
            User.ins.csd.gold += result_.gold;
            User.ins.csd.exp += result_.exp;
            User.ins.SaveCsd();
        }

        return result_;
    }

    public virtual void OnHpChanged(Controllable _ctrl) {
        if (UiMiniScore.ins) { UiMiniScore.ins.OnHpChanged(_ctrl); }
    }

    public virtual void OnScoreChanged(Controllable _ctrl) {
        if (UiMiniScore.ins) { UiMiniScore.ins.OnScoreChanged(_ctrl); }
    }

    /// <summary>
    /// Sends the relic's current hp, addressed by faction tag and index in the stage's relic list,
    /// to every client, where Rpc_syncRelic applies it and checks for loss.
    /// </summary>
    public virtual void OnRelicAttacked(Relic _relic) {
        pView.RPC("Rpc_syncRelic", PhotonTargets.All, _relic.tag,
            _relic.idxInStageFactionRelics, _relic.hp.c);
    }

    /// <summary>
    /// Puts the scene camera back, then after 3 seconds clears the local player's kills, deaths and
    /// score parts and syncs them.
    /// </summary>
    public virtual void OnRoundEnd() {
        FreeCam.ins.ToggleOff(null);
        SceneBase.ins.ToggleSceneCamOn(null);
        App.ins.ToggleBannerUpperCenter(true);

        LeanTween.delayedCall(gameObject, 3f, () => {
            if (localCtrl) {
                localCtrl.kills = 0;
                localCtrl.deaths = 0;
                localCtrl.score = 0f;
                localCtrl.scoreByDmg = 0f;
                localCtrl.scoreByKill = 0f;
                localCtrl.SyncRecord();
            }
        });

        // In relic defense the master refills every faction A relic to its maximum hp and
        // broadcasts each one so all clients start the next round with full relics.
        switch (Stage.ins.objective) {
            case Stage.Objective.DefenseRelic:
                if (PhotonNetwork.isMasterClient) {
                    for (int i = 0; i < Stage.ins.relics["A"].Count; i++) {
                        var relic = Stage.ins.relics["A"][i];
                        relic.hp.c = relic.hp.m;
                        pView.RPC("Rpc_syncRelic", PhotonTargets.All, 
                            relic.tag, relic.idxInStageFactionRelics, relic.hp.c);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Only the master reopens the room, zeroes both team scores and tells every client to reset;
    /// on other clients this call does nothing.
    /// </summary>
    public virtual void OnRoundReset() {
        if (PhotonNetwork.isMasterClient) {
            PhotonNetwork.room.IsOpen = true;

            PhotonNetwork.room.SetCustomProperties(
                new ExitGames.Client.Photon.Hashtable() {
                { "aScore", 0 }, { "rScore", 0 }}, null, false);
                
            pView.RPC("Rpc_resetRound", PhotonTargets.All);
        }
    }

    /// <summary>
    /// Rewinds the timeline: actIdx 0 and photonT -1 make the t = 0 act run again about a second
    /// later, after the UI ticker and all messages are cleared.
    /// </summary>
    [PunRPC]protected virtual void Rpc_resetRound() {
        if (corUpdateAction != null) { StopCoroutine(corUpdateAction); }
        Jui.ins.HideMainMsg();
        Jui.ins.HideSubMsg();
        UiPlayerList.ins.Hide(true);
        uiGamePopup.HideMsg();
        actIdx = 0;
        photonT = -1f;

        // Clears the score parts of every exposed ctrl on this client and updates the scoreboard;
        // only the local one writes zeroed kills and deaths to its Photon player properties.
        for (int i = 0; i < exposedCtrls.Count; i++) {
            var ctrl = exposedCtrls[i];
            ctrl.score = 0f;
            ctrl.scoreByKill = 0f;
            ctrl.scoreByDmg = 0f;

            OnScoreChanged(ctrl);

            if (ctrl.isLocal) {
                PhotonNetwork.player.SetCustomProperties(
                    new ExitGames.Client.Photon.Hashtable() {
                        { "kills", 0 }, { "deaths", 0 } }, null, false);
            }
        }
    }

    /// <summary>
    /// Balances teams from the exposed Controllables found in the scene rather than from the lists:
    /// the smaller team is returned, and a tie picks A or R at random, since the integer
    /// Random.Range excludes its upper bound of 2.
    /// </summary>
    public virtual Faction GetTeamFactionToSpawn() {
        var ctrls_ = FindObjectsOfType<Controllable>().ToList();
        ctrls_ = ctrls_.FindAll(x => x.isExposed).ToList();

        var aCnt_ = ctrls_.Count(x => x.faction == Faction.A);
        var rCnt_ = ctrls_.Count(x => x.faction == Faction.R);

        if (aCnt_ > rCnt_) { return Faction.R; }
        else if (aCnt_ < rCnt_) { return Faction.A;
        } else {
            Faction[] factions = { Faction.A, Faction.R };
            return factions[UnityEngine.Random.Range(0, 2)];
        }
    }

    /** <p>스테이지에서 플레이어가 사용할 컨트롤러를 생성합니다.</p>*/
    public virtual Controllable SpawnLocalCtrl(Faction _faction) {
        GameObject ctrlObj_ = null;

        switch (Stage.ins.mode) {
            case Stage.Mode.Race:
                // Race does not network-instantiate here: the waiting list builds the ride and its
                // object becomes the local ctrl.
                var rideS_ = User.ins.s.pawnSs[0].rideSs[0];
                rideS_.faction = _faction;
                ctrlObj_ = UiWaiting.ins.AddToWaitingList(rideS_, false).gameObject;
                break;

            case Stage.Mode.BattleRoyal:
                // Battle royale drops the player at a random spawn point facing a random yaw, with
                // name, level and exp taken from the saved user data.
                var erPawnS_ = User.ins.s.pawnSs[0];
                erPawnS_.name = User.ins.csd.nick;
                erPawnS_.l = User.ins.csd.lv;
                erPawnS_.exp = User.ins.csd.exp;
                erPawnS_.faction = _faction;
                var erstr_ = JsonConvert.SerializeObject(erPawnS_);
                var erpos_ = SceneBase.ins.GetSpawnRandomPos();
                ctrlObj_ = PhotonNetwork.Instantiate(erPawnS_.path, erpos_, 
                    Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f), 
                    0, new object[] { erstr_ });
                break;

            case Stage.Mode.DeathMatch:
            case Stage.Mode.TeamDeathMatch:
            case Stage.Mode.Wave:
            case Stage.Mode.Tutorial:
                // The other modes also carry rank and gold and spawn at the spawn root of the
                // chosen faction.
                var pawnS_ = User.ins.s.pawnSs[0];
                pawnS_.name = User.ins.csd.nick;
                pawnS_.rank = User.ins.csd.rank;
                pawnS_.l = User.ins.csd.lv;
                pawnS_.exp = User.ins.csd.exp;
                pawnS_.gold = User.ins.csd.gold;
                pawnS_.faction = _faction;
                var str_ = JsonConvert.SerializeObject(pawnS_);
                var spawnRoot_ = Stage.ins.GetSpawnRoot(_faction);
                ctrlObj_ = PhotonNetwork.Instantiate(pawnS_.path,
                    spawnRoot_.position, spawnRoot_.rotation, 0,
                    new object[] { str_ });
                break;
        }

        // The faction is set locally and then sent to every client so all copies agree.
        localCtrl = ctrlObj_.GetComponent<Controllable>();
        localCtrl.faction = _faction;
        localCtrl.pView.RPC("Rpc_syncFaction", PhotonTargets.All, (int)_faction);

        return localCtrl;
    }

    /// <summary>
    /// Builds a bot on the master as a room-owned scene object. Battle royale copies the prefab's
    /// pawn data and gives it an unused name from aiNames_; other modes assemble a survivor with a
    /// random character skin and a random main weapon skin.
    /// </summary>
    protected virtual Controllable SpawnAiCtrl(string _path,
                                               Faction _faction) {
        GameObject ctrlObj_ = null;

        switch (Stage.ins.mode) {
            case Stage.Mode.BattleRoyal:
                var origin_ = Resources.Load<Controllable>(_path);
                // Duplicate works on a copy, so the prefab's own pawn data is left unchanged.
                var aiPawnS_ = ((Pawn)origin_).s.Duplicate();

                var nameIdx_ = UnityEngine.Random.Range(0, aiNames_.Count);
                
                aiPawnS_.name = aiNames_[nameIdx_];
                aiNames_.RemoveAt(nameIdx_);
                
                aiPawnS_.faction = _faction;

                ctrlObj_ = PhotonNetwork.InstantiateSceneObject(aiPawnS_.path,
                    SceneBase.ins.GetSpawnRandomPos(), Quaternion.Euler(
                    0f, UnityEngine.Random.Range(0f, 360f), 0f),
                    0, new object[] { JsonConvert.SerializeObject(aiPawnS_) });

                ChatManager.ins.AddNetMsg("system : ", JLang.Get(
                    aiPawnS_.name + " connected.",
                    aiPawnS_.name + " 접속됨"), ChatType.System);

                return ctrlObj_.GetComponent<Controllable>();

            default:
                var pawnS_ = new PawnS();

                var skinS_ = new SkinS() {
                    na = GameInfo.ins.allCharcterSkins[
                        UnityEngine.Random.Range(
                            0, GameInfo.ins.allCharcterSkins.Length)],
                    gr = UnityEngine.Random.Range(0, 1), // 일단 고정
                };

                // The integer Random.Range excludes its maximum, so the weapon skin grade is 0 to
                // 3.
                var weaponSkinS_ = new SkinS() {
                    na = GameInfo.ins.allMainWeaponSkinsForAi[
                        UnityEngine.Random.Range(
                            0, GameInfo.ins.allMainWeaponSkinsForAi.Length)],
                    gr = UnityEngine.Random.Range(0, 4),
                };

                var weaponSkin_ = GameInfo.GetSkinPrefab(weaponSkinS_.na);

                // The bot's single slot item is the item the weapon skin applies to, at level 1 in
                // slot 0.
                var aiThingS_ = new SlotItemS() {
                    path = ((SlotItem)weaponSkin_.prefabToApply).s.path,
                    l = 1, // 일단 Lv1로 고정
                    slot = 0,
                    btn = 0,
                    skinS = weaponSkinS_
                };

                pawnS_.name = "AI";
                pawnS_.path = "survivor"; // 일단 AI는 서바이버만
                pawnS_.skins = new List<SkinS>();
                pawnS_.thingSs = new List<SlotItemS>();
                pawnS_.skins.Add(skinS_);
                pawnS_.thingSs.Add(aiThingS_);

                pawnS_.faction = _faction;

                var spawnRoot_ = Stage.ins.GetSpawnRoot(_faction);

                ctrlObj_ = PhotonNetwork.InstantiateSceneObject(pawnS_.path,
                    spawnRoot_.position, spawnRoot_.rotation, 0,
                    new object[] { JsonConvert.SerializeObject(pawnS_) });

                return ctrlObj_.GetComponent<Controllable>();
        }
    }

    /// <summary>
    /// While the round waits, the master adds one bot per second once the seconds left before Ready
    /// drop below the free slots. Example: maxPlayerCnt 20 with 15 ctrls leaves 5 slots, so bots
    /// start at under 5 seconds left and fill the room by Ready.
    /// </summary>
    protected virtual IEnumerator IEnum_spawnBattleRoyalAi() {
        var endTime_ = modePhotonTs[State.Ready];

        while (state == State.Waiting) {

            if (PhotonNetwork.isMasterClient) {
                var leftT_ = endTime_ - photonT;
                var cnt_ = Stage.ins.maxPlayerCnt - ctrls.Count;

                if (leftT_ < cnt_) {
                    SpawnAiCtrl("survivor", Faction.A);
                }
            }

            yield return new WaitForSeconds(1f);
        }
    }
    
    /// <summary>
    /// Every 15 seconds the master adds one bot to the smaller team once Playing has run 10
    /// seconds, up to maxPlayerCnt - 4 ctrls; with 10 slots, bots stop at 6 ctrls.
    /// </summary>
    protected virtual IEnumerator IEnum_tdmAi() {
        while (true) {
            if (PhotonNetwork.isMasterClient) {
                if (state == State.Playing && photonT > 10f) {
                    var cntToSpawn = Stage.ins.maxPlayerCnt - 4 - ctrls.Count;

                    if (cntToSpawn > 0) {
                        var aCnt_ = ctrls.Count(x => x.faction == Faction.A);
                        var rCnt_ = ctrls.Count(x => x.faction == Faction.R);
                        Faction faction_ = Faction.None;

                        if (aCnt_ < rCnt_) {
                            faction_ = Faction.A;

                        } else if (aCnt_ > rCnt_) {
                            faction_ = Faction.R;

                        } else {
                            faction_ = (UnityEngine.Random.Range(0f, 1f) > .5f
                                        ? Faction.A : Faction.R);
                        }

                        SpawnAiCtrl("survivor", faction_);

                        if (ChatManager.ins) {
                            ChatManager.ins.AddMsg("System", "AI generated.",
                            ChatType.System);
                        }
                    }
                }

                // The room stays open only while ctrls has free slots.
                PhotonNetwork.room.IsOpen = ctrls.Count < Stage.ins.maxPlayerCnt;
            }

            yield return new WaitForSeconds(15f);
        }
    }
    
    /// <summary>
    /// Every 5 seconds the master adds one faction A bot, from 5 seconds before Playing until the
    /// exposed players reach maxPlayerCnt - 1; the check skips the Finish state, and the room stays
    /// open while slots remain.
    /// </summary>
    protected virtual IEnumerator Ienum_waveAiPlayers() {
        while (true) {
            if (PhotonNetwork.isMasterClient) {
                if (state != State.Finish) {
                    var cnt_ = Stage.ins.maxPlayerCnt - 1 - exposedCtrls.Count;

                    if (photonT > modePhotonTs[State.Playing] - 5f && cnt_ > 0) {
                        SpawnAiCtrl("survivor", Faction.A);
                        ChatManager.ins.AddMsg("System", "AI generated.", ChatType.System);
                    }
                }

                PhotonNetwork.room.IsOpen = exposedCtrls.Count < Stage.ins.maxPlayerCnt;
            }

            yield return new WaitForSeconds(5f);
        }
    }
 
    /// <summary>
    /// Master-only creature spawner for the current wave; the NavMeshPath is created once and
    /// reused for every path test.
    /// </summary>
    protected virtual IEnumerator IEnum_waveCreatures() {
        var nPath_ = new UnityEngine.AI.NavMeshPath();
        
        while (true) {
            if (PhotonNetwork.isMasterClient && state == State.Playing) {
                var wave_ = Stage.ins.waves[waveIdx];
                // Picks a random creature type of the wave and a level from 1 up to maxLv - 1, as
                // the integer Random.Range excludes its maximum.
                var rand_ = UnityEngine.Random.Range(0, wave_.creatures.Count);
                var creature_ = wave_.creatures[rand_];
                var lv_ = UnityEngine.Random.Range(1, creature_.maxLv);

                var cnt_ = aliveCtrls.Count(x => x.faction == Faction.H
                                                 && x.path == creature_.path);
                Vector3 spawnPos_ = Vector3.zero;

                // A creature spawns only while the wave's quota is not met and fewer of that type
                // are alive than its scene cap; creatureCntSpawned is updated only when
                // OnCtrlSpawn's count RPC comes back.
                if (creatureCntSpawned < creatureCntTotal
                    && cnt_ < creature_.maxCntInScene) {

                    // Tries positions every 0.1 seconds, either a random navmesh vertex or a
                    // random creature spawn root, until one has a complete path over the first
                    // navmesh area to the first creature spawn root.
                    while (true) {
                        if (Stage.ins.isCreatureFromRandPos) {
                            spawnPos_ = Stage.ins.navTri.vertices[
                                UnityEngine.Random.Range(0,
                                Stage.ins.navTri.vertices.Length)];
                        } else {
                            spawnPos_ = Stage.ins.spawnRoots[Faction.H][
                                UnityEngine.Random.Range(0,
                                Stage.ins.spawnRoots[Faction.H].Length)].position;
                        }

                        UnityEngine.AI.NavMesh.CalculatePath(spawnPos_,
                            Stage.ins.spawnRoots[Faction.H][0].position, 1, nPath_);

                        if (nPath_.status == UnityEngine.AI.NavMeshPathStatus.PathComplete) {

                            // A dead creature with the same path is taken from the pool and
                            // respawned in place of a new instantiation; a new one receives its
                            // level as instantiation data.
                            var deads_ = deadCreatures.Find(
                                x => x.path == creature_.path);
                            
                            #region No Dead Creature
                            if (deads_ == null) {
                                PhotonNetwork.InstantiateSceneObject(
                                    creature_.path, spawnPos_,
                                    Quaternion.Euler(
                                        0f, UnityEngine.Random.Range(0f, 360f), 0f),
                                    0, new object[] {lv_});

                            } else {
                                deadCreatures.Remove(deads_);
                                deads_.Respawn(lv_, spawnPos_,
                                    Quaternion.Euler(0f,
                                        UnityEngine.Random.Range(0f, 360f), 0f));
                            }
                            #endregion
                            break;
                        }

                        yield return new WaitForSeconds(.1f);
                    }

                    // After a spawn the loop waits the wave's interval and then the usual second.
                    yield return new WaitForSeconds(wave_.spawnInterval);
                }
            }

            yield return new WaitForSeconds(1f);
        }
    }
 
    /// <summary>
    /// Spawns this client's ctrl once the scene is synced, then runs the callback.
    /// </summary>
    protected virtual IEnumerator IEnum_spawnLocalControlAfterSceneBaseSynced(Faction _faction, Action _actOnComplete) {
        #region Deside Faction
        yield return null; // 그룹이 새로 정해지고 UIPlayerList 등록될 때까지 기다려야함
        Faction faction_ = Faction.None;

        // Picks the smaller team from ctrls, or a random one on a tie.
        var aCount_ = ctrls.Count(x => x.faction == Faction.A);
        var rCount_ = ctrls.Count(x => x.faction == Faction.R);
        
        if (aCount_ > rCount_) {
            faction_ = Faction.R;

        } else if (aCount_ < rCount_) {
            faction_ = Faction.A;

        } else if (UnityEngine.Random.Range(0f, 1f) < .5f) {
            faction_ = Faction.A;

        } else {
            faction_ = Faction.R;
        }
        if (_faction != Faction.None) { faction_ = _faction; } // the faction asked for (battle royale and tutorial: A) wins
        #endregion
        
        // Polls every 0.1 seconds until SceneBase reports it is synced.
        while (!SceneBase.ins.isSynced) { yield return new WaitForSeconds(.1f); }

        SpawnLocalCtrl(faction_);

        if (_actOnComplete != null) { _actOnComplete(); }
    }

    /// <summary>
    /// Photon stream callback: the writing side sends its clock, and a reader keeps the value as
    /// the new target, takes its current photonT as the starting point and restarts the easing that
    /// Update performs.
    /// </summary>
    protected virtual void OnPhotonSerializeView(
        PhotonStream stream, PhotonMessageInfo info) {

        if (stream.isWriting) {
            stream.Serialize(ref photonT);

        } else {
            stream.Serialize(ref latestCorrectPhotonT);
            onUpdatePhotonT = photonT;
            fraction = 0f;
        }
    }

    /// <summary>
    /// Starts the lobby coroutine by name.
    /// </summary>
    protected virtual void OnJoinedLobby() {
        StartCoroutine("IEnum_onJoinedLobby");
    }

    /// <summary>
    /// Polls the room list for about two seconds (seven passes, 0.3 seconds apart) for an open room
    /// with space whose stage, mode and version match and whose isTest flag is set, then joins it
    /// or creates one.
    /// </summary>
    protected virtual IEnumerator IEnum_onJoinedLobby() {
        PhotonNetwork.player.NickName = User.ins.csd.nick;

        var t = 0f;
        List<RoomInfo> rooms = null;
        RoomInfo room = null;

        while (t < 2f) {
            t += .3f;
            rooms = PhotonNetwork.GetRoomList().ToList();

            for (int i = 0; i < rooms.Count; i++) {
                var stageName_ = (string)rooms[i].CustomProperties["stage"];
                var version_ = (float)rooms[i].CustomProperties["version"];
                var isTest_ = (bool)rooms[i].CustomProperties["isTest"];
                var mode = (Stage.Mode)rooms[i].CustomProperties["mode"];
                var roomInfo_ = rooms[i];

                // room is reassigned for each listed room and each pass, so only a match found in
                // the final pass is kept.
                room = (roomInfo_.PlayerCount < roomInfo_.MaxPlayers && roomInfo_.IsOpen
                    && stageName_ == SceneControl.ins.stage.name
                    && mode == Stage.ins.mode && version_ == App.ins.version
                    && isTest_) ? roomInfo_ : null;

                if (room != null) { break; }
            }
            
            yield return new WaitForSeconds(.3f);
        }

        // Rooms made here set isTest to true, unlike those made in Start, so this search only
        // finds rooms created by this same path.
        if (room == null) {
            var options_ = new RoomOptions();

            options_.CustomRoomProperties = new ExitGames.Client.Photon.Hashtable() {
                { "stage", SceneControl.ins.stage.name },
                { "mode", (int)Stage.ins.mode },
                { "version", App.ins.version },
                { "aScore", 0 },
                { "rScore", 0 },
                { "isTest", true }
            };
            options_.CustomRoomPropertiesForLobby =
                new string[] { "stage", "mode", "version", "isTest" };

            options_.MaxPlayers = (byte)Stage.ins.maxPlayerCnt;
            options_.IsVisible = true;
            options_.IsOpen = true;
            
            PhotonNetwork.CreateRoom(
                UnityEngine.Random.Range(0f, 9999999f).ToString(), options_,
                TypedLobby.Default);
        } else {
            PhotonNetwork.JoinRoom(room.Name);
        }
    }

    /// <summary>
    /// Builds the mode's timeline, then enables the component so Update starts ticking the clock
    /// and running acts.
    /// </summary>
    protected virtual void OnJoinedRoom() {
        SceneControl.ins.ToggleFadeScreen(false);

        switch (Stage.ins.mode) {
            // Tutorial has no timeline: it plays at once, tells actors and ctrls, and spawns the
            // player in faction A.
            case Stage.Mode.Tutorial:
                SceneControl.ins.ToggleLodingUiMini(false, string.Empty);
                state = State.Playing;
                // Clearing isSynced first makes the spawn coroutine wait until the scene is synced
                // again.
                SceneBase.ins.isSynced = false;

                if (PhotonNetwork.isMasterClient) {
                    SceneBase.ins.InitByMC();
                }

                for (int i = 0; i < sceneActorInss.Count; i++) {
                    sceneActorInss[i].OnGameStateChaged(state);
                }

                for (int i = 0; i < ctrls.Count; i++) {
                    ctrls[i].OnGameStateChaged(state);
                }

                PhotonNetwork.player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable() {
                    { "kills", 0 }, { "deaths", 0 }, { "record", 9999999f } }, null, false);

                StartCoroutine(IEnum_spawnLocalControlAfterSceneBaseSynced(Faction.A, () => {
                    SlotItemReseter.ins.ResetSlotItemsByGM(localCtrl);
                }));
                break;

            case Stage.Mode.BattleRoyal:
                // Battle royale act at 0: waiting phase with a fresh name pool, the master opens
                // the room and sets up the scene, the player spawns in faction A, and bots are
                // added if the stage allows them.
                actsByPhotonT.Add(new ActByPhotonT() {
                    t = 0f, act = () => {
                        state = State.Waiting;
                        aiNames_ = new List<string>(aiNames);
                        SceneControl.ins.ToggleLodingUiMini(false, string.Empty);

                        if (PhotonNetwork.isMasterClient) {
                            PhotonNetwork.room.IsOpen = true;
                            SceneBase.ins.InitByMC();
                        }

                        StartCoroutine(IEnum_spawnLocalControlAfterSceneBaseSynced(Faction.A, () => {
                            localCtrl.pView.RPC("Rpc_syncFaction",
                                PhotonTargets.All, (int)Faction.A);
                            UiCompass.ins.Init(localCtrl, false);
                            SlotItemReseter.ins.ResetSlotItemsByGM(localCtrl);
                            UiPlayer.ins.ToggleOpenBtn(true);
                        }));

                        Jui.ins.HideSelectPopup();

                        Jui.ins.ShowMainMsg(JLang.Get("Waiting other players", "다른 플레이어 기다리는 중"));
                        Jui.ins.ShowSubMsg(string.Empty);

                        if (corUpdateAction != null) { StopCoroutine(corUpdateAction); }
                        corUpdateAction = StartCoroutine(IEnum_updateAction(1f, () => {
                            // Countdown to Ready; with Ready at 30 and photonT 25.4, (int)(31 -
                            // 25.4) shows 5.
                            var rt_ = (int)(modePhotonTs[State.Ready] + 1f - photonT);
                            Jui.ins.UpdateSubMsg(JLang.Get(rt_ + " second left.", rt_ + "초 후 게임이 시작됩니다."));
                        }));

                        if (Stage.ins.isSpawnBots) {
                            StartCoroutine("IEnum_spawnBattleRoyalAi");
                        }

                        actIdx++;
                    }
                });

                // At Ready the room closes, ctrls are told the new state, and the countdown
                // switches to the start of Playing.
                actsByPhotonT.Add(new ActByPhotonT() {
                    t = modePhotonTs[State.Ready], act = () => {
                        state = State.Ready;
                        PhotonNetwork.room.IsOpen = false;
                        SceneBase.ins.ToggleScreen(false);

                        for (int i = 0; i < ctrls.Count; i++) {
                            ctrls[i].OnGameStateChaged(state);
                        }

                        Jui.ins.ShowMainMsg(JLang.Get("Ready for fight", "준비단계"));
                        Jui.ins.ShowSubMsg(string.Empty);
                        Jui.ins.ShowToast(Jui.Type.Notice, JLang.Get(
                            "Spread and find some weapons",
                            "흩어져서 좋은 장비와 위치를 선점하세요."), 5f, false, true);

                        StopCoroutine(corUpdateAction);
                        corUpdateAction = StartCoroutine(IEnum_updateAction(1f, () => {
                            var leftT_ = (int)(modePhotonTs[State.Playing] + 1f - photonT);
                            Jui.ins.UpdateSubMsg(JLang.Get(
                                "Spread and find some weapons. (left time : " + leftT_ + "sec",
                                "흩어져서 좋은 장비와 위치를 선점하세요. (남은 시간 : " + leftT_ + "초)"));
                            PhotonNetwork.room.IsOpen = false;
                        }));

                        actIdx++;
                    }
                });

                actsByPhotonT.Add(new ActByPhotonT() {
                    t = modePhotonTs[State.Ready] + 5f, act = () => {
                        SceneBase.ins.ToggleScreen(false);
                        Jui.ins.ShowToast(Jui.Type.Notice, JLang.Get(
                            "Weapon and ammos are in wood boxes of the field.",
                            "장비는 맵의 여러 장소에 있는 박스에 들어있습니다."),
                            5f, false, true);

                        actIdx++;
                    }
                });

                // At Playing every ctrl is moved to faction H and told the state, and the
                // countdown switches to Finish.
                actsByPhotonT.Add(new ActByPhotonT() {
                    t = modePhotonTs[State.Playing], act = () => {
                        state = State.Playing;

                        for (int i = 0; i < ctrls.Count; i++) {
                            ctrls[i].SetFaction(Faction.H);
                            ctrls[i].OnGameStateChaged(state);
                        }

                        Jui.ins.ShowMainMsg(JLang.Get("Survivor : " + aliveCtrls.Count, "생존자 : " + aliveCtrls.Count + "명"));
                        Jui.ins.ShowToast(Jui.Type.Notice, JLang.Get(
                            "Now Battle stated. you can attack others",
                            "전투가 시작되었습니다. 이제 상대방을 공격할 수 있습니다."),
                            5f, false, true);

                        StopCoroutine(corUpdateAction);
                        corUpdateAction = StartCoroutine(IEnum_updateAction(1f, () => {
                            var rt_ = (int)(modePhotonTs[State.Finish] + 1f - photonT);
                            Jui.ins.UpdateSubMsg(JLang.Get("left time : " + rt_ + "sec", "남은 시간 : " + rt_ + "초"));
                        }));

                        actIdx++;
                    }
                });

                actsByPhotonT.Add(new ActByPhotonT() {
                    t = modePhotonTs[State.Playing] + 10f, act = () => {
                        // The safe zone runs from 10 seconds into Playing until 10 seconds before
                        // Finish.
                        SaftyZone.ins.ToggleOn(modePhotonTs[State.Playing] + 10f, modePhotonTs[State.Finish] - 10f);
                        Jui.ins.ShowToast(Jui.Type.Notice, JLang.Get("Safty zone setted.", "안전지대가 설정되었습니다."), 5f, false, true);
                        actIdx++;
                    }
                });

                actsByPhotonT.Add(new ActByPhotonT() {
                    t = modePhotonTs[State.Playing] + 15f, act = () => {
                        Jui.ins.ShowToast(Jui.Type.Notice, JLang.Get("Safty zone will shrink over time.",
                            "시간이 지날 수록 안전지대의 크기가 줄어듭니다."), 5f, false, true);
                        actIdx++;
                    }
                });

                actsByPhotonT.Add(new ActByPhotonT() {
                    t = modePhotonTs[State.Playing] + 20f, act = () => {
                        Jui.ins.ShowToast(Jui.Type.Notice, JLang.Get("Check the compass left upper screen and stay in safty zone.",
                            "좌측 상단의 나침반을 참고하여 안전지대 안에 머무르세요."), 5f, false, true);
                        actIdx++;
                    }
                });

                // A hundred seconds into Playing, one or fewer survivors end the round early by
                // jumping to 6 seconds before Finish, the time of the next act.
                actsByPhotonT.Add(new ActByPhotonT() {
                    t = modePhotonTs[State.Playing] + 100f, act = () => {
                        if (aliveCtrls.Count <= 1) {
                            Jui.ins.UpdateSubMsg(string.Empty);
                            StopCoroutine(corUpdateAction);
                            photonT = modePhotonTs[State.Finish] - 6f;
                        }

                        actIdx++;
                    }
                });

                // When one or fewer survive, the main message becomes a countdown to Finish next
                // to the survivor count.
                actsByPhotonT.Add(new ActByPhotonT() {
                    t = modePhotonTs[State.Finish] - 6f, act = () => {
                        if (aliveCtrls.Count <= 1) {
                            StopCoroutine(corUpdateAction);

                            corUpdateAction = StartCoroutine(IEnum_updateAction(1f, () => {
                                var rt_ = (int)(modePhotonTs[State.Finish] + 1f - photonT);
                                Jui.ins.ShowMainMsg(JLang.Get("left time : " + rt_ + "sec", "남은 시간 : " + rt_ + "초"));
                                Jui.ins.UpdateSubMsg(JLang.Get("Survivor : " + aliveCtrls.Count, "생존자 : " + aliveCtrls.Count + "명"));
                            }));
                        }

                        actIdx++;
                    }
                });

                // At Finish the local ctrl is switched off, the safe zone goes away and the player
                // list opens, with a countdown to the next round.
                actsByPhotonT.Add(new ActByPhotonT() {
                    t = modePhotonTs[State.Finish], act = () => {
                        state = State.Finish;
                        localCtrl.Toggle(false);
                        SaftyZone.ins.ToggleOff();
                        Jui.ins.ShowMainMsg(JLang.Get("Round over", "라운드 종료"));
                        Jui.ins.ShowSubMsg(string.Empty);
                        UiPlayerList.ins.Show(Faction.A, -1);

                        UiPlayer.ins.ToggleOff(true);
                        UiPlayer.ins.ToggleOpenBtn(false);

                        StopCoroutine(corUpdateAction);

                        corUpdateAction = StartCoroutine(IEnum_updateAction(1f, () => {
                            var rt_ = (int)(modePhotonTs[State.Finish] + 11f - photonT);
                            Jui.ins.UpdateSubMsg(JLang.Get(
                                "left time to next round : " + rt_ + "sec",
                                "다음 라운드까지 남은시간 : " + rt_ + "초)"));
                        }));

                        actIdx++;
                    }
                });

                // Five seconds after Finish the local ctrl is destroyed and isSynced cleared, so
                // the next round's spawn waits for a fresh sync.
                actsByPhotonT.Add(new ActByPhotonT() {
                    t = modePhotonTs[State.Finish] + 5f, act = () => {
                        SceneBase.ins.isSynced = false;
                        UiCompass.ins.Toggle(false);

                        if (localCtrl) { PhotonNetwork.Destroy(localCtrl.gameObject); }
                        actIdx++;
                    }
                });

                // Does not increment actIdx, so it runs every second until Rpc_resetRound rewinds
                // the timeline; on other clients OnRoundReset does nothing.
                actsByPhotonT.Add(new ActByPhotonT() {
                    t = modePhotonTs[State.Finish] + 10f, act = () => {
                        OnRoundReset();
                    }
                });
                break;

            case Stage.Mode.DeathMatch:
            case Stage.Mode.TeamDeathMatch:
                // The bot coroutine is started once per OnJoinedRoom call, outside the timeline.
                if (Stage.ins.isSpawnBots) { StartCoroutine("IEnum_tdmAi"); }

                // Deathmatch act at 0: the master reopens the room, zeroes scores, sets up the
                // scene and destroys the scene-owned ctrls it owns, which are bots; the player
                // then respawns, or spawns on the team GetTeamFactionToSpawn-style balancing
                // picks.
                actsByPhotonT.Add(new ActByPhotonT() {
                    t = 0f, act = () => {
                        App.ins.ToggleBannerUpperCenter(false);
                        App.ins.ToggleBannerLarge(false);
                        SceneControl.ins.ToggleLodingUiMini(false, string.Empty);
                        state = State.Playing;

                        if (PhotonNetwork.isMasterClient) {
                            PhotonNetwork.room.IsOpen = true;

                            PhotonNetwork.room.SetCustomProperties(
                                new ExitGames.Client.Photon.Hashtable() {
                                { "aScore", 0 }, { "rScore", 0 }}, null, false);

                            SceneBase.ins.InitByMC();

                            for (int i = 0; i < ctrls.Count; i++) {
                                if (ctrls[i].pView.isMine && ctrls[i].pView.isSceneView) {
                                    PhotonNetwork.Destroy(ctrls[i].gameObject);

                                } else {
                                    print(ctrls[i].pView.owner.NickName);
                                }
                            }
                        }

                        if (localCtrl) {
                            localCtrl.Respawn();
                            uiGamePopup.HideMsg();

                        } else {
                            StartCoroutine(IEnum_spawnLocalControlAfterSceneBaseSynced(
                                Faction.None, () => { uiGamePopup.HideMsg(); }));
                        }

                        if (corUpdateAction != null) { StopCoroutine(corUpdateAction); }

                        corUpdateAction = StartCoroutine(IEnum_updateAction(1f, () => {
                            // Round time left shown as minutes and seconds, with a popup for the
                            // last five seconds.
                            var rt_ = (int)(modePhotonTs[State.Finish] + 1f - photonT);
                            uiGameMain.Update_timeUi(JMethod.ToMinuteAndSecond(rt_));

                            if (rt_ <= 5f) {
                                uiGamePopup.ShowMsg(JLang.Get(
                                "Round end in " + rt_ + " seconds.",
                                "라운드가 " + rt_ + " 초후 종료됩니다."), 0f, 220f);
                            }
                        }));

                        actIdx++;
                    }
                });

                // At Finish the team scores decide the panel: the higher team's members see their
                // win and the others a loss, equal scores show a draw, and every ctrl is switched
                // off.
                actsByPhotonT.Add(new ActByPhotonT() {
                    t = modePhotonTs[State.Finish], act = () => {
                        state = State.Finish;
                        var aScore_ = (int)PhotonNetwork.room.CustomProperties["aScore"];
                        var rScore_ = (int)PhotonNetwork.room.CustomProperties["rScore"];

                        if (aScore_ > rScore_) {
                            if (localCtrl.faction == Faction.A) {
                                uiTdmResult.Show(UiTdmResult.Type.BlueTeamWin);
                            } else {
                                uiTdmResult.Show(UiTdmResult.Type.TeamLose);
                            }

                        } else if (aScore_ < rScore_) {
                            if (localCtrl.faction == Faction.R) {
                                uiTdmResult.Show(UiTdmResult.Type.RedTeamWin);
                            } else {
                                uiTdmResult.Show(UiTdmResult.Type.TeamLose);
                            }

                        } else { uiTdmResult.Show(UiTdmResult.Type.Draw); }

                        OnRoundEnd();
                        uiGameMain.Update_timeUi(JLang.Get("WAITING", "대기중"));
                        uiGamePopup.ShowMsg(string.Empty, 0f, 220f);
                        
                        for (int i = 0; i < ctrls.Count; i++) {
                            ctrls[i].Toggle(false);
                        }

                        // lTime_ is captured by the ticker, so its value falls by one each second
                        // across calls, counting 15 down to 0.
                        float lTime_ = 15f;

                        if (corUpdateAction != null) { StopCoroutine(corUpdateAction); }

                        corUpdateAction = StartCoroutine(IEnum_updateAction(1f, () => {
                            uiGamePopup.UpdateMsg(JLang.Get(
                                "New round start in " + lTime_ + "sec.",
                                lTime_ + "초 후 다음 라운드가 시작됩니다."));

                            if (lTime_ <= 0f) {
                                uiGamePopup.HideMsg();
                            }

                            lTime_ -= 1;
                        }));

                        actIdx++;
                    }
                });

                // Ten seconds after Finish the reward is claimed, and five seconds later the
                // master resets the round.
                actsByPhotonT.Add(new ActByPhotonT() {
                    t = modePhotonTs[State.Finish] + 10f, act = () => {
                        App.ins.ToggleBannerUpperCenter(false);
                        App.ins.ToggleBannerLarge(true);
                        uiTdmResult.OnClick_getReward();
                        actIdx++;
                    }
                });

                actsByPhotonT.Add(new ActByPhotonT() {
                    t = modePhotonTs[State.Finish] + 15f, act = () => {
                        OnRoundReset();
                    }
                });
                break;

            // Race act at 0: waiting phase, the master sets up the scene, and a local ride is
            // spawned and added to ctrls directly.
            case Stage.Mode.Race: // the ride waits, then races
                actsByPhotonT.Add(new ActByPhotonT() {
                    t = 0f, act = () => {
                        state = State.Waiting;
                        SceneControl.ins.ToggleLodingUiMini(false, string.Empty);
                        if (PhotonNetwork.isMasterClient) { SceneBase.ins.InitByMC(); }
                        if (!localCtrl) { ctrls.Add(SpawnLocalCtrl(Faction.A)); }
                        actIdx++;
                    }
                });

                actsByPhotonT.Add(new ActByPhotonT() {
                    t = modePhotonTs[State.Playing], act = () => {
                        state = State.Playing; // the last act runs each second: the ranking takes in racers who joined late
                        UiRaceRankingMini.ins.ToggleOn();
                        UiRaceRankingMini.ins.Update_();
                    }
                });
                break;

            case Stage.Mode.Wave:
                // Wave setup; on the master setting waveIdx sends the index to every client, and
                // the creature spawner starts before the timeline runs.
                waveCntTotal = Stage.ins.waves.Count;
                waveIdx = 0;

                StartCoroutine("IEnum_waveCreatures");

                if (Stage.ins.isSpawnBots) { StartCoroutine("Ienum_waveAiPlayers"); }
                    
                //== actsByPhotonT ==//  모드별 시간흐름에 따른 변화 등록
                actsByPhotonT.Add(new ActByPhotonT() {
                    t = 0f, act = () => {
                        // Wave act at 0 opens each wave: counts are reset for the current wave,
                        // and only the first wave also sets up the round, spawns or respawns the
                        // player and clears the master's scene-owned ctrls.
                        state = State.Waiting;

                        // A wave whose creatures total zero counts as cleared at once, because
                        // zero killed already reaches the total of zero.
                        OnCreatureCntsChanged(true);

                        if (corUpdateAction != null) { StopCoroutine(corUpdateAction); }

                        if (waveIdx > 0) {
                            corUpdateAction = StartCoroutine(IEnum_updateAction(1f,
                                () => {
                                    // Countdown to Playing, shown with the one-based wave number.
                                    var rt_ = (int)(modePhotonTs[State.Playing] + 1f - photonT);
                                    uiGamePopup.ShowMsg(
                                        JLang.Get("Ready for wave " + (waveIdx + 1), "웨이브 " + (waveIdx + 1) + " 를 준비하세요.")
                                        + " (" + rt_ + ")", 0f,
                                        220f);
                                })
                            );
                        } else {
                            corUpdateAction = StartCoroutine(IEnum_updateAction(1f,
                                () => {
                                    var rt_ = (int)(modePhotonTs[State.Playing] + 1f - photonT);
                                    uiGamePopup.ShowMsg(
                                        JLang.Get("Round preparing - Waiting players", "라운드 준비중 - 플레이어 대기중")
                                        + " (" + rt_ + ")", 0f, 220f);
                                })
                            );

                            #region SetRound
                            App.ins.ToggleBannerUpperCenter(false);
                            App.ins.ToggleBannerLarge(false);
                            SceneControl.ins.ToggleLodingUiMini(false, string.Empty);

                            if (PhotonNetwork.isMasterClient) {
                                SceneBase.ins.InitByMC();

                                for (int i = 0; i < ctrls.Count; i++) {
                                    //  pView.isSceneView 체크 안하면 캐릭터가 씬에 잘못 생성되는
                                    // 상황이 있어서 아예 캐릭터는 다 삭제하고 다시 스폰하도록 수정함
                                    // (이전에 스폰되면 안되는 위치에서 스폰되었음)
                                    if (ctrls[i].pView.isMine && ctrls[i].pView.isSceneView) {
                                        PhotonNetwork.Destroy(ctrls[i].gameObject);
                                    }
                                }
                            }

                            if (localCtrl) {
                                localCtrl.Respawn();
                            } else {
                                localCtrl = SpawnLocalCtrl(Faction.A);
                            }
                            #endregion
                        }
                        
                        actIdx++;
                    }
                });

                // At Playing the spawner starts placing creatures and a short wave-start message
                // replaces the countdown.
                actsByPhotonT.Add(new ActByPhotonT() {
                    t = modePhotonTs[State.Playing], act = () => {
                        state = State.Playing;

                        if (corUpdateAction != null) { StopCoroutine(corUpdateAction); }

                        uiGamePopup.ShowMsg(
                            JLang.Get("Wave " + (waveIdx + 1) + " start", "웨이브 " + (waveIdx + 1) + " 시작"),
                            3f);
                        
                        actIdx++;
                    }
                });

                // At Finish the result picks the panel; on success every exposed ctrl is switched
                // off, and the master destroys scene-owned non-exposed ctrls, the creatures.
                actsByPhotonT.Add(new ActByPhotonT() {
                    t = modePhotonTs[State.Finish], act = () => {
                        state = State.Finish;

                        switch (result) {
                            case Result.WinSurvive:
                            case Result.WinRelic:
                                uiGameMain.Show_result(UiTdmResult.Type.Sucess);

                                for (int i = 0; i < exposedCtrls.Count; i++) {
                                    exposedCtrls[i].Toggle(false);
                                }

                                break;

                            case Result.LoseSurvive:
                            case Result.LoseRelic:
                                uiGameMain.Show_result(UiTdmResult.Type.Fail);

                                break;
                        }

                        OnRoundEnd();
                        uiGameMain.Update_timeUi(JLang.Get("WAITING", "대기중"));

                        if (corUpdateAction != null) { StopCoroutine(corUpdateAction); }

                        corUpdateAction = StartCoroutine(IEnum_updateAction(1f, () => {
                            // Countdown to the new round, which OnRoundReset starts at Finish +
                            // 15; at photonT = Finish it shows 16.
                            var rt_ = (int)(modePhotonTs[State.Finish] + 16f - photonT);
                            uiGamePopup.ShowMsg(JLang.Get(
                                    "New round start in " + rt_ + "sec.",
                                    rt_ + "초 후 다음 라운드가 시작됩니다."),
                                0f, -300f);
                        }));

                        if (PhotonNetwork.isMasterClient) {
                            for (int i = 0; i < ctrls.Count; i++) {
                                if (ctrls[i].pView.isSceneView
                                    && !ctrls[i].isExposed) {
                                        
                                    // ctrls[i].pView.isSceneView는
                                    // Start에서 InitByMC 호출 전에 스폰되어있는 캐릭터를 체크하는 것.
                                    // 삭제하지 않으면 StageBase.InitByMC의 ctrls를 캐싱하는 부분이
                                    // Awake에서 하게되어 Start 시점에 Destroy된 캐릭터 때문에 에러가 난다.
                                    // 넷포톤 스폰 오브젝트라 캐릭터와 캐릭터간의 Destroy 순서 의존성 문제는
                                    // 없음 -> 알아서 정리됨
                                    PhotonNetwork.Destroy(ctrls[i].gameObject);
                                }
                            }
                        }
                        
                        actIdx++;
                    }
                });

                // Ten seconds after Finish the reward is claimed and the master destroys every
                // remaining scene-owned ctrl, bots included.
                actsByPhotonT.Add(new ActByPhotonT() {
                    t = modePhotonTs[State.Finish] + 10f, act = () => {
                        App.ins.ToggleBannerUpperCenter(false);
                        App.ins.ToggleBannerLarge(true);
                        uiTdmResult.OnClick_getReward();

                        if (PhotonNetwork.isMasterClient) {
                            for (int i = 0; i < ctrls.Count; i++) {
                                if (ctrls[i].pView.isSceneView) {
                                    PhotonNetwork.Destroy(ctrls[i].gameObject);
                                }
                            }
                        }

                        actIdx++;
                    }
                });

                actsByPhotonT.Add(new ActByPhotonT() {
                    t = modePhotonTs[State.Finish] + 15f, act = () => {
                        OnRoundReset();
                    }
                });

                break;
        }

        // Starting Update only after the timeline is complete means no act is looked up before it
        // has been added.
        enabled = true;

        // Pushes the scoreboard entries of ctrls this client owns.
        for (int i = 0; i < ctrls.Count; i++) {
            if (ctrls[i].isExposed && ctrls[i].pView.isMine) {
                OnScoreChanged(ctrls[i]);
            }
        }
    }

    #region Updates
    /// <summary>
    /// Calls the action at once and then every _delT seconds until the coroutine is stopped; one
    /// WaitForSeconds instance is reused for every tick.
    /// </summary>
    IEnumerator IEnum_updateAction(float _delT, Action _actOnUpdate) {
        var wait = new WaitForSeconds(_delT);

        while (true) {
            _actOnUpdate();
            yield return wait;
        }
    }

    /// <summary>
    /// Leaves the match: modes other than battle royale and team deathmatch save and sync the user
    /// data, UI coroutines stop, every UiMark component is destroyed, the local ctrl is removed and
    /// the title scene loads.
    /// </summary>
    public virtual void OnDisconnectedFromPhoton() {
        SceneBase.ins.ToggleSceneCamOn(null);

        switch (Stage.ins.mode) {
            case Stage.Mode.BattleRoyal:
            case Stage.Mode.TeamDeathMatch:
                break;

            default:
                User.ins.SaveAllAndSync();
                break;
        }

        UiControl.ins.enabled = false;
        UiControl.ins.StopAllCoroutines();
        QuestManager.ins.StopAllCoroutines();

        if (UiCompass.ins) { UiCompass.ins.Toggle(false); }

        var marks = FindObjectsOfType<UiMark>();

        for (int i = 0; i < marks.Length; i++) {
            Destroy(marks[i]);
        }

        if (localCtrl) { PhotonNetwork.Destroy(localCtrl.gameObject); }
        
        SceneControl.ins.ToggleFadeScreen(true);
        
        SceneControl.ins.ChangeScene("0_title", false, true,
            TextAnchor.MiddleCenter, GADBannerSize.Banner, 0f);
    }

    /// <summary>
    /// Any room property change, team scores included, refreshes the score display.
    /// </summary>
    protected virtual void OnPhotonCustomRoomPropertiesChanged(
        ExitGames.Client.Photon.Hashtable propertiesThatChanged) {
        
        uiGameMain.Update_scoreUi();
    }

    protected virtual void OnPhotonPlayerPropertiesChanged(
        object[] playerAndUpdatedProps) {
    }

    protected virtual void OnPhotonPlayerConnected(PhotonPlayer _pPlayer) {
        if (ChatManager.ins) {
            ChatManager.ins.AddMsg("System", _pPlayer.NickName + " connected",
            ChatType.System);
        }
    }
    
    protected virtual void OnPhotonPlayerDisconnected(
        PhotonPlayer _pPlayer) {

        if (ChatManager.ins) {
            ChatManager.ins.AddMsg(string.Empty,
                _pPlayer.NickName + " disconnected", ChatType.System);
        }
    }

    private void OnPhotonInstantiate(PhotonMessageInfo _info) {
        print("OnPhotonInstantiate");
    }
    #endregion

    #region Rpcs
    /// <summary>
    /// The master has already set the index before sending; non-masters store it, and their setter
    /// does not resend it.
    /// </summary>
    [PunRPC]
    protected virtual void Rpc_syncWaveIdx(int _idx) {
        if (!PhotonNetwork.isMasterClient) { waveIdx = _idx; }
        
        uiGameMain.UPdate_waveInfo(_idx);
    }
    
    /// <summary>
    /// Both arrays are replaced by the master's copies and the totals recomputed, which may advance
    /// the wave on every client.
    /// </summary>
    [PunRPC]
    protected virtual void Rpc_snycCreatureCnts(int[] _creatureCntsSpawned,
                                                int[] _creatureCntsKilled) {
        
        creatureCntsSpawned = _creatureCntsSpawned;
        creatureCntsKilled = _creatureCntsKilled;
        OnCreatureCntsChanged(false);
    }

    /// <summary>
    /// With _isWaveReset the arrays are rebuilt for the current wave and the quota recomputed, e.g.
    /// creatures with totalCnt 10 and 5 give 15; killed counts of 10 and 4 then show 1 left.
    /// </summary>
    private void OnCreatureCntsChanged(bool _isWaveReset) {
        if (_isWaveReset) {
            creatureCntsSpawned = new int[Stage.ins.waves[waveIdx].creatures.Count];
            creatureCntsKilled = new int[Stage.ins.waves[waveIdx].creatures.Count];

            for (int i = 0; i < creatureCntsKilled.Length; i++) {
                creatureCntsSpawned[i] = 0;
                creatureCntsKilled[i] = 0;
            }

            creatureCntTotal = 0;

            for (int i = 0; i < Stage.ins.waves[waveIdx].creatures.Count; i++) {
                creatureCntTotal +=
                    Stage.ins.waves[waveIdx].creatures[i].totalCnt;
            }
        }

        creatureCntSpawned = 0;
        creatureCntKilled = 0;

        for (int i = 0; i < creatureCntsKilled.Length; i++) {
            creatureCntSpawned += creatureCntsSpawned[i];
            creatureCntKilled += creatureCntsKilled[i];
        }

        uiGameMain.Update_timeUi((creatureCntTotal - creatureCntKilled).ToString());

        // A cleared wave moves to the next one by rewinding actIdx and setting photonT to 0, so
        // the Waiting act runs on the next check; after the last wave the result becomes a win,
        // the index returns to 0 and the clock jumps 5 seconds before Finish.
        if (creatureCntKilled >= creatureCntTotal) {
            waveIdx++;

            if (waveIdx < waveCntTotal) {
                actIdx = 0;
                photonT = 0f;

            } else {
                switch (Stage.ins.objective) {
                    case Stage.Objective.SurviveInRound:
                        result = Result.WinSurvive;
                        break;

                    case Stage.Objective.DefenseRelic:
                        result = Result.WinRelic;
                        break;
                }

                waveIdx = 0;
                photonT = modePhotonTs[State.Finish] - 5f;
            }
        }
    }

    /// <summary>
    /// Appends the received record and sends the whole list as JSON to every client, which replaces
    /// its records with it.
    /// </summary>
    [PunRPC]
    protected virtual void Rpc_registRecord(string _recordS) {
        var record_ = JsonConvert.DeserializeObject<Record>(_recordS);
        records.Add(record_);
        pView.RPC("Rpc_syncRecord", PhotonTargets.All,
            JsonConvert.SerializeObject(records));
    }

    [PunRPC]
    protected virtual void Rpc_syncRecord(string _recordSs) {
        records = JsonConvert.DeserializeObject<List<Record>>(_recordSs);

        if (UiStageClear.ins) { UiStageClear.ins.Update_(); }
    }

    [PunRPC] protected virtual void Rpc_addNetMsg(string _name, string _msg, int _chatType) {
        ChatManager.ins.AddMsg(_name, _msg, (ChatType)_chatType);
    }

    /// <summary>
    /// Applies a relic's hp and refreshes the first mini quest when it protects relics; when this
    /// relic's hp reaches 0 and no relic of its faction has hp left, the round is lost and the
    /// clock jumps 10 seconds before Finish.
    /// </summary>
    [PunRPC] protected virtual void Rpc_syncRelic(string _factionTag, int _idx, float _hp) {
        var relic = Stage.ins.relics[_factionTag][_idx];
        relic.hp.c = _hp;

        if (Stage.ins.miniQuests[0] is MiniQuest.ProtectRelic) { Stage.ins.miniQuests[0].OnUpdate(); }

        if (relic.hp.c <= 0f) {
            if (Stage.ins.relics[_factionTag].Count(x => x.hp.c > 0f) <= 0) {
                result = Result.LoseRelic;
                photonT = modePhotonTs[State.Finish] - 10f;

                Stage.ins.miniQuests[0].OnFail();
            }
        }
    }
    #endregion

    #endregion
}
