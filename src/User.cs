/*
 * Keeps the player's profile in a persistent singleton. It holds two save blobs: csd (level,
 * nickname, gold, stats) and s (preferences and pawns). Both are stored in PlayerPrefs as
 * Newtonsoft JSON. On Android and iOS, Start loads them and connects to Google Play, and the
 * connection handlers raise e_onLogined. On other platforms it loads and raises the event after
 * one second. Gold, experience and rank helpers change csd in memory only; the Save methods write
 * it out. Odin buttons fill test data into the first pawn.
 */
using Newtonsoft.Json;
using Sirenix.OdinInspector;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class User : MonoBehaviour
{
    /// <summary>
    /// When set, Awake wipes PlayerPrefs before Start's Load runs, so csd and s keep their
    /// inspector values.
    /// </summary>
    [SerializeField] public bool forceDeletePlayerPrafs;

    public static User ins;

    public Locale locale;


    /// <summary>
    /// With default values, nick is "notInit", which TitleManagerSimple treats as no nickname and
    /// prompts for one.
    /// </summary>
    public CloudSaveData csd;

    public delegate void OnGoldChanged(float _gold);
    public delegate void OnThingSsChanged();
    public event OnGoldChanged onGoldChanged;
    public event OnThingSsChanged onThingSsChanged;

    public delegate void Del_onLogined();
    /// <summary>
    /// Static, so listeners can subscribe before the instance exists.
    /// </summary>
    public static event Del_onLogined e_onLogined;

    [HideInInspector] public Pawn pawn;
    [HideInInspector] public Ride ride;

    public S s;

    [FoldoutGroup("Add Things")]
    [SerializeField] private List<Thing> thingsToAdd;
    [FoldoutGroup("Test")]
    [SerializeField] private Skin testSkin;

    [System.Serializable]
    public class CloudSaveData
    {
        public int lv = 1;
        public string nick = "notInit";
        public float version;
        public float gold = 100;
        public int rank;
        public float exp;

        public int kills;
        public int deaths;
        public float score;
        public int supportPoint;

        public string data;
    }

    [System.Serializable]
    public class S
    {
        public Dictionary<Preference.Type, float> preferences;
        public List<PawnS> pawnSs;
    }
    /// <summary>
    /// Only the first instance survives scene loads; later copies destroy themselves, so ins always
    /// refers to the original.
    /// </summary>
    private void Awake()
    {
        if (ins == null)
        {
            ins = this;
            // The instance id suffix makes the kept object's name unique.
            gameObject.name += "_" + GetInstanceID();
            DontDestroyOnLoad(gameObject);
            if (forceDeletePlayerPrafs)
            {
                PlayerPrefs.DeleteAll();
            }
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private IEnumerator Start()
    {
        // Subscribed on every platform, but Connect is only called on mobile.
        GooglePlayConnection.ActionPlayerConnected += OnPlayerConnected;
        GooglePlayConnection.ActionPlayerDisconnected += OnPlayerDisconnected;
        GooglePlayConnection.ActionConnectionResultReceived += ActionConnectionResultReceived;

        if (Application.platform == RuntimePlatform.Android || (Application.platform == RuntimePlatform.IPhonePlayer))
        {
            Debug.Log("AltaVan : gold a " + csd.gold);
            Load();
            // Set before the connect attempt and cleared by each of the three connection handlers.
            App.ins.isFocusOutByAd = true;
            GooglePlayConnection.Instance.Connect();
        }
        else
        {
            Load();
            // On non-mobile platforms, login is simulated one second after loading.
            yield return new WaitForSeconds(1f);
            OnLogined();
        }
    }

    private void OnPlayerConnected()
    {
        Debug.Log("AltaVan : OnPlayerConnected!!!!!");
        App.ins.isFocusOutByAd = false;
    }

    private void ActionConnectionResultReceived(GooglePlayConnectionResult result)
    {
        Debug.Log("AltaVan : ActionConnectionResultReceived!!!!!");
        if (result.IsSuccess)
        {
            Debug.Log("AltaVan : " + GooglePlayManager.Instance.player.name);
            Debug.Log("AltaVan : " + GooglePlayManager.Instance.currentAccount);
            Debug.Log("AltaVan : " + GooglePlayManager.Instance.player.playerId);
            // A successful sign-in replaces the saved nickname with the Google Play player name
            // before the event fires.
            ins.csd.nick = GooglePlayManager.Instance.player.name;
            OnLogined();
        }
        else
        {
            // On failure, no login event is raised here.
            Debug.Log("AltaVan : ActionConnectionResultReceived f " + result.code.ToString());
        }
        App.ins.isFocusOutByAd = false;
    }

    void OnLogined()
    {
        if (e_onLogined != null)
        {
            e_onLogined();
        }
    }

    private void OnPlayerDisconnected()
    {
        Debug.Log("AltaVan : OnPlayerDisconnected!!!!!");
        // "Guest" is a non-empty nickname, so the title scene skips its nickname prompt.
        ins.csd.nick = "Guest";
        OnLogined();
        Debug.Log("AltaVan : gold b " + csd.gold);
        App.ins.isFocusOutByAd = false;
    }

    /// <summary>
    /// Negative values subtract; nothing is clamped or saved here.
    /// </summary>
    public void AddGold(float _val)
    {
        csd.gold += _val;
        if (onGoldChanged != null)
        {
            onGoldChanged(csd.gold);
        }
    }

    public bool AddExpAndIsLvUp(float _val)
    {
        csd.exp += _val;
        int oldLv = csd.lv;
        // The level is recomputed from total experience rather than incremented, so one call can
        // skip several levels.
        int nowLv = ExpToLv(csd.exp);
        csd.lv = nowLv;
        return oldLv < nowLv;
    }

    public bool CheckAndIsRankUp()
    {
        // Kills over deaths, with zero deaths counted as one and the result capped at 1. For
        // example, 3 kills and 0 deaths give 1, and 2 kills and 4 deaths give 0.5.
        float kdr_ = Mathf.Min(1f, csd.kills / (float)Mathf.Max(1, csd.deaths));
        int oldRank = csd.rank;
        // The highest rank whose level and KDR minimums are met (ranks ascend).
        int nextRank = GameInfo.ins.rankInfo.infos.FindLastIndex(x => x.minLv <= csd.lv && x.minKDR <= kdr_);
        // If no rank qualifies, FindLastIndex gives -1. Rank can also fall, but only a rise
        // returns true.
        csd.rank = nextRank;
        return oldRank < nextRank;
    }

    public int ExpToLv(float _exp)
    {
        // 5 / 7f is float division, about 0.714. Experience 0 gives level 1; 128 gives 0.05 × 32 =
        // 1.6, so level 2; 2187 gives 0.05 × 243 = 12.15, so level 13.
        return (int)(0.05f * Mathf.Pow(_exp, 5 / 7f)) + 1;
    }

    [FoldoutGroup("Add Things")]
    [Button(ButtonSizes.Small)]
    void AddThingSs()
    {
        // Each thing's state is duplicated into the first pawn's inventory, so s.pawnSs needs at
        // least one entry.
        for (int i = 0; i < thingsToAdd.Count; i++)
        {
            SlotItemS item = thingsToAdd[i].s.Duplicate();

            s.pawnSs[0].thingSs.Add(item);
        }
    }

    [FoldoutGroup("Add Things")]
    [Button(ButtonSizes.Small)]
    void DuplicateLastThingS()
    {
        // Requires the first pawn to already own at least one thing.
        SlotItemS item = s.pawnSs[0].thingSs[s.pawnSs[0].thingSs.Count - 1].Duplicate();

        s.pawnSs[0].thingSs.Add(item);
    }

    [FoldoutGroup("Test")]
    [Button(ButtonSizes.Small)]
    void TestSetSIs()
    {
        // The first pawn's inventory is cleared and refilled with one copy of the test skin's
        // prefab per entry in grs.
        List<SlotItemS> thingSs = s.pawnSs[0].thingSs;
        thingSs.Clear();

        for (int i = 0; i < testSkin.grs.Count; i++)
        {
            SlotItemS si = ((SlotItem)testSkin.prefabToApply).s.Duplicate();
            SkinS skinS = si.skinS;

            // Only the first copy gets slot 0 and button 0; the rest get slot 1000 and button -1.
            if (i == 0)
            {
                si.slot = 0;
                si.btn = 0;
            }
            else
            {
                si.slot = 1000;
                si.btn = -1;
            }
            si.l = 1;
            skinS.gr = i;
            skinS.l = 1;
            skinS.q = 1;
            skinS.na = testSkin.name;

            thingSs.Add(si);
        }
        // Saves both blobs so the test inventory persists.
        SaveAllAndSync();
    }

    [Button(ButtonSizes.Small)]
    void DeletePlayerPrafs()
    {
        PlayerPrefs.DeleteAll();
    }
    /// <summary>
    /// Writes only csd; s is saved by SaveAllAndSync.
    /// </summary>
    public void SaveCsd()
    {
        PlayerPrefs.SetString("csd", JsonConvert.SerializeObject(csd));
    }
    /// <summary>
    /// Calls SaveCsd and logs a message.
    /// </summary>
    public void SaveAndSncyCsd()
    {
        SaveCsd();
        print("구글 클라우드와 싱크...");
    }
    [Button(ButtonSizes.Small)]
    public void SaveAllAndSync()
    {
        // Writes both blobs under the same keys that Load reads.
        PlayerPrefs.SetString("csd", JsonConvert.SerializeObject(csd));
        PlayerPrefs.SetString("userS", JsonConvert.SerializeObject(s));
    }
    [Button(ButtonSizes.Small)]
    public void Load()
    {
        // A missing key leaves the current value, such as the inspector defaults.
        if (PlayerPrefs.HasKey("csd")) { csd = JsonConvert.DeserializeObject<CloudSaveData>(PlayerPrefs.GetString("csd")); }
        if (PlayerPrefs.HasKey("userS")) { s = JsonConvert.DeserializeObject<S>(PlayerPrefs.GetString("userS")); }
        // Both events fire even when nothing was stored, so listeners always refresh after a load.
        if (onGoldChanged != null)
        {
            onGoldChanged(csd.gold);
        }
        if (onThingSsChanged != null)
        {
            onThingSsChanged();
        }
    }
}
