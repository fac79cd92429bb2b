/*
 * Per-scene stage settings exposed through the static ins: mode, objective, rewards, sounds,
 * allowed content, AI roster and waves. Awake registers the instance, caches the navmesh
 * triangulation and the child interactables, and copies spawn points and sounds from the SceneBase
 * when none are set. GetSpawnRoot picks a random spawn point for a faction, or from all factions
 * in death match. GetRandomAiPawnS builds a pawn state from a random roster entry.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.AI;
using System;
using Sirenix.OdinInspector;

public class Stage : SerializedMonoBehaviour
{
    public static Stage ins;

	public Mode mode;
	public Objective objective = Objective.TeamWin;
	public string path;
    public string sceneName;
    public int maxPlayerCnt = 10;
    public bool isSpawnBots;
    public bool isCreatureFromRandPos;
    public int idx;
    public int roundToComplete = 1;
    public Quest stageQuest;
    public JLang.Data title;
    public JLang.LongData description;
    public AdInfo adInfo;
    public MinMax allowedLv;
    public Reward reward;
    public Sound sound_bgm;
    public Sound sound_ambient;
    public List<Thing.Type> allowedThingTypes;
    public List<Faction> allowedFactions;    
    public List<Transform> checkPoints;
    /// <summary>
    /// Spawn points per faction; when left null, Awake fills them from the SceneBase.
    /// </summary>
    public Dictionary<Faction, Transform[]> spawnRoots;
    [SerializeField] private SceneReseter sceneReseter;
    [SerializeField] private SlotItemReseter siReseter;
    public Dictionary<string, List<Relic>> relics;
    public List<AI> ais;
    public List<Wave> waves;
    [HideInInspector] public List<Interactable> interactables;
    public List<MiniQuest> miniQuests;
    /// <summary>
    /// All spawn points flattened, built on the first death-match request and reused afterwards, so
    /// later changes to spawnRoots are not reflected.
    /// </summary>
    private List<Transform> spawnRootsForDM;
    public float creatureHpMutil = 1f;
    public float creatureSpeedMulti = 1f;

    [HideInInspector] public NavMeshTriangulation navTri;

    [System.Serializable]
    public class SpawnRoot
    {
        public Faction faction;
        public Transform[] trs;
    }

    [System.Serializable]
    public class Reward
    {
        public float totalGold;
        public float totalExp;
        public List<float> shares;
    }

    [System.Serializable]
    public class AdInfo
    {
        public AdOnStart adOnStart;
        public BannerMode bannerMode;

        public enum AdOnStart
        {
            None, GoogleInterstisial, GoogleVideo
        }

        public enum BannerMode
        {
            None, OnlyInven, Always
        }
    }

    [System.Serializable]
    public class Sound
    {
        public AudioClip aClip;
        public float vol = 1f;
    }

    [System.Serializable]
    public class AI
    {
        public Controllable ctrl;
        public Skin skin;
        public int lv = 1;
        public Transform spawnRoot;
        public int rank;
        public List<Thing> things;
    }

    public enum Mode
    {
        Test,
        DeathMatch,
        TeamDeathMatch,
        CaptureFlag,
        BattleRoyal,
        Coop,
        Wave,
        SniperCompetition,
        Single,
        NeutralZone,
        Lobby,
        Field,
        Race,
        FlightTest,
        Tutorial,
    }

    public enum Objective
    {
        TeamWin,
        BestScore,
        SurviveInRound,
        DefenseRelic        
    }

    private void Awake()
    {
        // Whichever Stage wakes last becomes ins.
        ins = this;

        navTri = NavMesh.CalculateTriangulation();

        // Only interactables active at Awake are collected, and later ones are not added.
        interactables = GetComponentsInChildren<Interactable>().ToList<Interactable>();

        var _sceneBase = FindObjectOfType<SceneBase>();
        // Sounds come from the SceneBase only together with spawn points, so a stage with its own
        // spawnRoots keeps its own sound settings.
        if (spawnRoots == null)
        {
            spawnRoots = _sceneBase.spawnRoots;            
            sound_bgm = _sceneBase.sound_bgm;
            sound_ambient = _sceneBase.sound_ambient;
        }

        if(sceneReseter)
        {
            sceneReseter.gameObject.SetActive(true);
        }   
    }

    public Transform GetSpawnRoot(Faction _faction)
    {
        switch(mode)
        {
            case Mode.DeathMatch:
                // Every faction's spawn points serve the death match.
                if (spawnRootsForDM == null)
                {
                    spawnRootsForDM = spawnRoots.Values.SelectMany(x => x).ToList();
                }

                // For example, 3 factions with 4 points each give 12 equally likely candidates.
                return spawnRootsForDM[
                UnityEngine.Random.Range(0, spawnRootsForDM.Count)
                ];

            default:
            {                
                var _trArray = spawnRoots[_faction];
                // The integer Random.Range excludes its maximum, so every index from 0 to Length -
                // 1 can come up; a faction with no entry makes the dictionary indexer throw.
                return _trArray[UnityEngine.Random.Range(0, _trArray.Length)];
            }                
        }
    }

    public PawnS GetRandomAiPawnS()
    {
        // Roster entries are equally likely, and the entry's ctrl must be a Pawn for the cast that
        // follows.
        var _ai = ais[UnityEngine.Random.Range(0, ais.Count)];

        // Starts from the Duplicate of the roster pawn's state, then overrides name, level, rank,
        // things and skin from the roster entry.
        PawnS _pawnS = ((Pawn)_ai.ctrl).s.Duplicate();
        _pawnS.name = "AI";
        _pawnS.l = _ai.lv;
        _pawnS.rank = _ai.rank;
        // The things are replaced by duplicates of the roster entry's things.
        _pawnS.thingSs.Clear();
        for (int i = 0; i < _ai.things.Count; i++)
        {
            _pawnS.thingSs.Add(_ai.things[i].s.Duplicate());
        }

        _pawnS.skins.Clear();
        // A single skin entry named after the roster skin replaces the skin list, and skinIdx 0
        // selects it.
        var _skinS = new SkinS
        {
            l = 1,
            na = _ai.skin.name,
            q = 1,
            n = true
        };
        _pawnS.skins.Add(_skinS);

        _pawnS.skinIdx = 0;
        return _pawnS;
    }
}
