// Stand-in for Photon PUN 1's PhotonNetwork and PhotonHandler: one local client (always master), rooms kept in this process, no network.
// Test hook: `PhotonNetwork.StandInRoomOfAnotherClient(name, options)` lists a room that another client made (one player in it).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// PUN's PhotonTargets also has MasterClient and the buffered and via-server values; this stub
/// keeps only All and Others.
/// </summary>
public enum PhotonTargets { All, Others }
public enum CloudRegionCode { eu, us, asia, jp, au, usw, sa, cae, kr, @in, none }

public class ServerSettings { public string AppID = string.Empty; }

public static class PhotonNetwork
{
    public static ServerSettings PhotonServerSettings = new ServerSettings();
    public static bool autoJoinLobby = true;
    public static PhotonPlayer player { get; private set; } = new PhotonPlayer(1);
    static readonly List<Room> rooms = new List<Room>();
    static bool offline, online, connecting, lobby;
    static int session;
    static Room current;
    static CloudRegionCode region = CloudRegionCode.none;

    public static bool offlineMode
    {
        get => offline;
        set
        {
            if (value == offline) return;
            if (value && (online || connecting)) { Debug.LogError("Can't start OFFLINE mode while connected!"); return; }
            offline = value;
            current = null;
            if (value) Send("OnConnectedToMaster");
        }
    }
    public static bool connected => offline || online;
    public static bool insideLobby => online && lobby;
    public static bool inRoom => current != null;
    public static Room room => current;
    public static bool isMasterClient => offline || inRoom;
    public static PhotonPlayer masterClient => isMasterClient ? player : null;
    public static CloudRegionCode CloudRegion => online ? region : CloudRegionCode.none;
    public static int countOfPlayersInRooms => rooms.Sum(r => r.playerCount);
    /// <summary>
    /// PUN reports the players online across the whole application; this stub counts only the local
    /// client, so it is 1 while online and 0 otherwise.
    /// </summary>
    public static int countOfPlayers => online ? 1 : 0;

    /// <summary>
    /// The gameVersion is ignored here, while PUN uses it so that only clients of the same version
    /// meet.
    /// </summary>
    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (online || connecting) { Debug.LogError("ConnectUsingSettings() failed. Can only connect while in state 'Disconnected'."); return false; }
        connecting = true;
        PhotonHandler.Run(Connect(++session));
        return true;
    }

    static IEnumerator Connect(int s)
    {
        // the name server, region and master server answer in about half a second
        yield return new WaitForSeconds(0.5f);
        if (s != session) yield break;
        connecting = false;
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            Debug.Log("PUN stand-in: connect failed, the internet is not reachable.");
            Send("OnDisconnectedFromPhoton");
            yield break;
        }
        online = true;
        region = PhotonHandler.BestRegionCodeInPreferences;
        // Every region answers alike from this process, so the first one is the best and is kept as PUN keeps it.
        if (region == CloudRegionCode.none) PhotonHandler.BestRegionCodeInPreferences = region = default(CloudRegionCode);
        Send("OnConnectedToPhoton");
        yield return null;
        if (s != session) yield break;
        if (!autoJoinLobby) { Send("OnConnectedToMaster"); yield break; }
        lobby = true;
        Send("OnJoinedLobby");
    }

    public static void Disconnect()
    {
        if (!offline && !online && !connecting) return;
        session++;
        offline = online = connecting = lobby = false;
        Room left = current;
        current = null;
        if (left != null)
        {
            if (--left.playerCount <= 0) rooms.Remove(left);
            Send("OnLeftRoom");
        }
        Send("OnDisconnectedFromPhoton");
    }

    // the host's fresh start: no connection, no rooms, a new local player
    internal static void StandInReset()
    {
        session++;
        offline = online = connecting = lobby = false;
        current = null;
        rooms.Clear();
        player = new PhotonPlayer(1);
    }

    public static void OverrideBestCloudServer(CloudRegionCode region) => PhotonHandler.BestRegionCodeInPreferences = region;

    /// <summary>
    /// PUN asks the server to make the given player master; here the local player in a room already
    /// is master, so this only checks that player and changes nothing.
    /// </summary>
    public static bool SetMasterClient(PhotonPlayer masterClientPlayer)
    {
        if (!inRoom || masterClientPlayer != player) { Debug.LogError("SetMasterClient failed: that player is not in this room."); return false; }
        return true;
    }

    public static void StandInRoomOfAnotherClient(string roomName, RoomOptions roomOptions) =>
        rooms.Add(new Room(roomName, roomOptions) { playerCount = 1 });

    public static RoomInfo[] GetRoomList() =>
        insideLobby ? rooms.Where(r => r.visible).Select(r => r.ForLobby()).ToArray() : new RoomInfo[0];

    /// <summary>
    /// The typedLobby is ignored here, while PUN creates the room in that lobby; every room of this
    /// stub lands in the one list that GetRoomList reads.
    /// </summary>
    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (!CanEnter("CreateRoom")) return false;
        var r = new Room(roomName ?? Guid.NewGuid().ToString(), roomOptions ?? new RoomOptions());
        if (offline) { Enter(r, true); return true; }
        Later(() =>
        {
            if (rooms.Any(x => x.Name == r.Name)) Send("OnPhotonCreateRoomFailed", new object[] { (short)32766, "A game with the specified id already exist." });
            else { rooms.Add(r); Enter(r, true); }
        });
        return true;
    }

    public static bool JoinRoom(string roomName)
    {
        if (!CanEnter("JoinRoom")) return false;
        if (offline) { Enter(new Room(roomName, new RoomOptions()), false); return true; }
        Later(() =>
        {
            Room r = rooms.Find(x => x.Name == roomName);
            if (r == null) Send("OnPhotonJoinRoomFailed", new object[] { (short)32758, "Game does not exist" });
            else if (!r.open) Send("OnPhotonJoinRoomFailed", new object[] { (short)32764, "Game closed" });
            else if (r.maxPlayers > 0 && r.playerCount >= r.maxPlayers) Send("OnPhotonJoinRoomFailed", new object[] { (short)32765, "Game full" });
            else Enter(r, false);
        });
        return true;
    }

    static bool CanEnter(string op)
    {
        if (current == null && (offline || online)) return true;
        Debug.LogError(op + " failed: the client is not on the master server or is already in a room.");
        return false;
    }

    static void Enter(Room r, bool created)
    {
        current = r;
        r.playerCount++;
        lobby = false;
        if (created) Send("OnCreatedRoom");
        Send("OnJoinedRoom");
    }

    static void Later(Action act) => PhotonHandler.Run(Deferred(session, act));
    static IEnumerator Deferred(int s, Action act)
    {
        yield return null;
        if (s == session && online && current == null) act();
    }

    /// <summary>
    /// The group is ignored here, while PUN sends the instantiation only to that interest group.
    /// </summary>
    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data) =>
        Spawn(prefabName, position, rotation, data, player.ID);

    public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data)
    {
        if (!isMasterClient) { Debug.LogError("Failed to InstantiateSceneObject prefab: " + prefabName + ". Client is not the MasterClient."); return null; }
        return Spawn(prefabName, position, rotation, data, 0);
    }

    static GameObject Spawn(string prefabName, Vector3 position, Quaternion rotation, object[] data, int ownerId)
    {
        if (!inRoom) { Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room."); return null; }
        GameObject prefab = Resources.Load<GameObject>(prefabName);
        if (prefab == null) { Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder."); return null; }
        PhotonView.Spawning prev = PhotonView.spawning;
        PhotonView.spawning = new PhotonView.Spawning { ownerId = ownerId, data = data };
        GameObject go;
        try
        {
            go = UnityEngine.Object.Instantiate(prefab, position, rotation);
            foreach (PhotonView v in go.GetComponentsInChildren<PhotonView>(true)) v.Init();
        }
        finally { PhotonView.spawning = prev; }
        var info = new PhotonMessageInfo(player, go.GetComponent<PhotonView>());
        foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>()) if (mb) Call(mb, "OnPhotonInstantiate", new object[] { info }, false);
        return go;
    }

    /// <summary>
    /// PUN lets only the owner or the master client destroy a networked object and removes it on
    /// the other clients as well; this stub destroys any given object locally without that check.
    /// </summary>
    public static void Destroy(GameObject targetGo) { if (targetGo) UnityEngine.Object.Destroy(targetGo); }
    public static void Destroy(PhotonView targetView) { if (targetView) UnityEngine.Object.Destroy(targetView.gameObject); }

    // PUN's callbacks: sent by name to every MonoBehaviour of the active objects, enabled or not.
    internal static void Send(string method, object arg = null)
    {
        object[] args = arg == null ? new object[0] : new[] { arg };
        foreach (MonoBehaviour mb in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
            if (mb) Call(mb, method, args, false);
    }

    static readonly Dictionary<(Type, string, bool), List<MethodInfo>> methods = new Dictionary<(Type, string, bool), List<MethodInfo>>();

    // Calls the most derived method of that name whose parameters fit; an RPC needs [PunRPC] and may take a trailing PhotonMessageInfo.
    internal static bool Call(MonoBehaviour target, string method, object[] args, bool rpc, PhotonMessageInfo info = default)
    {
        Type type = target.GetType();
        if (!methods.TryGetValue((type, method, rpc), out List<MethodInfo> list))
        {
            list = new List<MethodInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                list.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == method && (!rpc || m.IsDefined(typeof(PunRPC), true))));
            methods[(type, method, rpc)] = list;
        }
        foreach (MethodInfo m in list)
        {
            ParameterInfo[] ps = m.GetParameters();
            int n = ps.Length;
            bool withInfo = rpc && n > 0 && ps[n - 1].ParameterType == typeof(PhotonMessageInfo);
            if (withInfo) n--;
            object[] call;
            if (!rpc && n == 0) call = null;
            else if (Fits(ps, n, args)) call = withInfo ? args.Concat(new object[] { info }).ToArray() : args;
            else continue;
            try { m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, call, null); }
            catch (Exception e) when (!rpc) { Debug.LogError(e.ToString()); }
            return true;
        }
        return false;
    }

    static bool Fits(ParameterInfo[] ps, int n, object[] args)
    {
        if (n != args.Length) return false;
        for (int i = 0; i < n; i++)
        {
            Type p = ps[i].ParameterType;
            if (args[i] == null ? p.IsValueType : !p.IsInstanceOfType(args[i])) return false;
        }
        return true;
    }
}

// PUN's hidden "PhotonMono" object: runs the connection steps on the frame loop and keeps the best region in PlayerPrefs.
public class PhotonHandler : MonoBehaviour
{
    static PhotonHandler ins;

    public static CloudRegionCode BestRegionCodeInPreferences
    {
        get => Enum.TryParse(PlayerPrefs.GetString("PUNCloudBestRegion"), out CloudRegionCode r) ? r : CloudRegionCode.none;
        set => PlayerPrefs.SetString("PUNCloudBestRegion", value.ToString());
    }

    internal static void Run(IEnumerator routine)
    {
        if (!ins)
        {
            var go = new GameObject("PhotonMono");
            go.hideFlags = HideFlags.HideInHierarchy;
            DontDestroyOnLoad(go);
            ins = go.AddComponent<PhotonHandler>();
        }
        ins.StartCoroutine(routine);
    }
}
