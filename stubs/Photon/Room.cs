// Stand-in for Photon PUN 1's RoomInfo, Room, RoomOptions, TypedLobby and PhotonPlayer, and ExitGames' Hashtable: plain state of this process.
using System.Collections.Generic;
using System.Linq;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key] { get => TryGetValue(key, out object v) ? v : null; set => base[key] = value; }
    }
}

public class TypedLobby { public static readonly TypedLobby Default = new TypedLobby(); }

/// <summary>
/// PUN's RoomOptions has more settings, such as PlayerTtl and EmptyRoomTtl; this stub keeps only
/// these.
/// </summary>
public class RoomOptions
{
    public byte MaxPlayers;
    public bool IsVisible = true, IsOpen = true;
    public Hashtable CustomRoomProperties;
    public string[] CustomRoomPropertiesForLobby;
}

public class RoomInfo
{
    internal string roomName;
    internal bool open = true, visible = true;
    internal int maxPlayers, playerCount;
    internal readonly Hashtable props = new Hashtable();
    internal RoomInfo() { }

    public string Name => roomName;
    public string name => roomName;
    public bool IsOpen => open;
    public int MaxPlayers => maxPlayers;
    public int PlayerCount => playerCount;
    public Hashtable CustomProperties => props;

    // Custom properties: string keys only, a null value removes the key, expectedValues must all match first.
    internal static bool Merge(Hashtable into, Hashtable set, Hashtable expected)
    {
        if (set == null) return false;
        if (expected != null && expected.Any(kv => !Equals(into[kv.Key], kv.Value))) return false;
        foreach (KeyValuePair<object, object> kv in set.Where(kv => kv.Key is string).ToList())
            if (kv.Value == null) into.Remove(kv.Key); else into[kv.Key] = kv.Value;
        return true;
    }
}

public class Room : RoomInfo
{
    readonly string[] lobbyKeys;

    internal Room(string roomName, RoomOptions o)
    {
        this.roomName = roomName;
        open = o.IsOpen;
        visible = o.IsVisible;
        maxPlayers = o.MaxPlayers;
        lobbyKeys = o.CustomRoomPropertiesForLobby ?? new string[0];
        Merge(props, o.CustomRoomProperties, null);
    }

    /// <summary>
    /// PUN's Room can also set IsVisible and MaxPlayers; this stub can set only IsOpen.
    /// </summary>
    public new bool IsOpen { get => open; set => open = value; }

    /// <summary>
    /// The webForward flag is ignored here, while PUN uses it to forward the change to the web
    /// hooks.
    /// </summary>
    public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
    {
        if (Merge(props, propertiesToSet, expectedValues)) PhotonNetwork.Send("OnPhotonCustomRoomPropertiesChanged", propertiesToSet);
    }

    // What the lobby lists: a copy holding only the properties named for the lobby.
    internal RoomInfo ForLobby()
    {
        var info = new RoomInfo { roomName = roomName, open = open, maxPlayers = maxPlayers, playerCount = playerCount };
        foreach (string k in lobbyKeys) if (props.ContainsKey(k)) info.props[k] = props[k];
        return info;
    }
}

public class PhotonPlayer
{
    public readonly int ID;
    public string NickName { get; set; } = string.Empty;
    public Hashtable CustomProperties { get; } = new Hashtable();
    public bool IsMasterClient => PhotonNetwork.masterClient == this;

    internal PhotonPlayer(int id) { ID = id; }

    public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
    {
        if (RoomInfo.Merge(CustomProperties, propertiesToSet, expectedValues) && PhotonNetwork.inRoom)
            PhotonNetwork.Send("OnPhotonPlayerPropertiesChanged", new object[] { this, propertiesToSet });
    }
}
