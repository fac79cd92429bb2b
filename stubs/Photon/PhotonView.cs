// Stand-in for Photon PUN 1's PhotonView, PunRPC, PhotonMessageInfo and PhotonStream: view ids, ownership and RPCs run on this client.
using System;
using System.Collections.Generic;
using UnityEngine;

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

/// <summary>
/// PUN's PhotonMessageInfo also carries a server timestamp; this stub holds only the sender and the
/// view.
/// </summary>
public struct PhotonMessageInfo
{
    public readonly PhotonPlayer sender;
    public readonly PhotonView photonView;
    public PhotonMessageInfo(PhotonPlayer sender, PhotonView view) { this.sender = sender; photonView = view; }
}

/// <summary>
/// PUN's PhotonStream also has SendNext, ReceiveNext and more; this stub keeps only Serialize over
/// a plain list.
/// </summary>
public class PhotonStream
{
    readonly List<object> data = new List<object>();
    int read;
    public readonly bool isWriting;
    public PhotonStream(bool write, object[] incomingData) { isWriting = write; if (incomingData != null) data.AddRange(incomingData); }
    public void Serialize<T>(ref T obj) { if (isWriting) data.Add(obj); else if (read < data.Count) obj = (T)data[read++]; }
}

public class PhotonView : MonoBehaviour
{
    internal class Spawning { internal int ownerId; internal object[] data; }
    internal static Spawning spawning;
    static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
    int id, ownerId;
    object[] data;

    public int viewID { get { Init(); return id; } }
    public bool isSceneView { get { Init(); return id / 1000 == 0; } }
    public PhotonPlayer owner { get { Init(); return ownerId == PhotonNetwork.player.ID ? PhotonNetwork.player : null; } }
    public bool isMine { get { Init(); return ownerId == PhotonNetwork.player.ID || ownerId == 0 && PhotonNetwork.isMasterClient; } }
    public object[] instantiationData { get { Init(); return data; } }

    void Awake() => Init();

    void OnDestroy() { if (views.TryGetValue(id, out PhotonView v) && ReferenceEquals(v, this)) views.Remove(id); }

    // Ids as PUN gives them: 1..999 for scene views, player.ID*1000+n for a player's instantiated views.
    internal void Init()
    {
        if (views.TryGetValue(id, out PhotonView v) && ReferenceEquals(v, this)) return;
        if (spawning != null) { ownerId = spawning.ownerId; data = spawning.data; id = Allocate(ownerId * 1000); }
        else if (id == 0 || views.TryGetValue(id, out v) && v) id = Allocate(0);
        views[id] = this;
    }

    static int Allocate(int first)
    {
        for (int i = first + 1; i < first + 1000; i++) if (!views.TryGetValue(i, out PhotonView v) || !v) return i;
        throw new InvalidOperationException("No free PhotonView id after " + first);
    }

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        if (InRoom(methodName) && target == PhotonTargets.All) Execute(methodName, parameters);
    }

    public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
    {
        if (targetPlayer == null) { Debug.LogError("RPC \"" + methodName + "\" was sent to no player."); return; }
        if (InRoom(methodName) && targetPlayer == PhotonNetwork.player) Execute(methodName, parameters);
    }

    static bool InRoom(string methodName)
    {
        if (PhotonNetwork.inRoom) return true;
        Debug.Log("RPCs can only be sent in rooms. Call of \"" + methodName + "\" is dropped.");
        return false;
    }

    void Execute(string methodName, object[] args)
    {
        args = args ?? new object[0];
        var info = new PhotonMessageInfo(PhotonNetwork.player, this);
        bool found = false;
        foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>()) found |= PhotonNetwork.Call(mb, methodName, args, true, info);
        if (!found) Debug.LogError("PhotonView with ID " + viewID + " has no [PunRPC] method \"" + methodName + "\" taking " + args.Length + " such arguments.");
    }
}
