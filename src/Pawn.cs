/*
 * Defines a pawn's saved data and the Pawn actor that uses it. PawnS carries progression,
 * inventory lists and world pose, and it copies itself through a JSON round trip. On Start, Pawn
 * decides ownership; when it is the owner it takes the local user's first saved pawn. It then tags
 * its hierarchy by faction, refreshes its slots and reads its Hp stat. Inventory adds and removes
 * keep curThingsMass in step with s.thingSs.
 */
using ExitGames.Client.Photon;
using System.Collections.Generic;
using UnityEngine;
using System;
using Sirenix.OdinInspector;

public class Relation
{
    public Pawn pawn;
    public float val;
}

public class Reputation
{
    public Faction faction;
    public float score;
}

public static class PawnStatic
{
    /// <summary>
    /// Returns true for every pawn and list.
    /// </summary>
    public static bool IsInvenCapableOf(this Pawn pawn, List<SlotItemS> pickupSs)
    {
        return true;
    }
}

[System.Serializable]
public class PawnS
{
    /// <summary>
    /// Not serialized, so the JSON copy in Duplicate leaves out the link back to the Pawn.
    /// </summary>
    [System.NonSerialized, HideInInspector]
    public Pawn p;

    public string name;
    public string path;
    public Faction faction;
    public string stage;
    public int rank;
    public float exp;
    public float gold;

    /// <summary>
    /// Levels start at 1 and are raised by Controllable.AddExp.
    /// </summary>
    public int l = 1;
    public float capacity;
    public float skillPoint;

    public int stageIdx;
    public int storyIdx;
    public int skinIdx;

    public bool isStoryShown;

    public List<Mastery> masteries;
    public List<StatS> statSs;
    public List<SkinS> skins;
    public List<SlotItemS> thingSs;
    public List<SlotItemS> skillSs;
    public List<SlotItemS> thingSsOnSafe;
    public List<RideS> rideSs;
    public List<BuffS> buffSs;
    public List<QuestS> questSs;
    public List<Relation> relations;
    public List<Reputation> factionScores;
    public List<string> collegues;

    public string data;

    [HideInInspector]
    public Vector3 pos;

    [HideInInspector]
    public Quaternion rot;

    public PawnS Duplicate()
    {
        // Serializing and then deserializing yields a new object graph, so the copy shares no
        // lists with the original.
        return Newtonsoft.Json.JsonConvert.DeserializeObject<PawnS>(Newtonsoft.Json.JsonConvert.SerializeObject(this));
    }
}

public class Pawn : Controllable
{
    [FoldoutGroup("Pawn")]
    public Ride curRide;

    [FoldoutGroup("Pawn")]
    public PawnS s;

    [FoldoutGroup("Pawn")]
    public Vector3 pickupPosOffset;

    protected Camera cam;

    protected bool canBeAttacked;

    public override void OnDestroy()
    {
        base.OnDestroy();
    }

    protected virtual void Start()
    {
        isLocal = IsLocal();

        if (pView)
        {
            if (isLocal)
            {
                // A PawnS is a class, so the owner's s is the same object as the user's first
                // stored pawn.
                s = User.ins.s.pawnSs[0];
            }

            // The tags come from s.faction, so a remote copy must already have s set before Start.
            JMethod.ChangeTagsRecursively(tr, s.faction.ToString());
        }

        UpdateSlots();

        hp = StatStatic.Get(s.statSs, StatType.Hp);
    }

    protected virtual void UpdateSlots()
    {
        if (s.thingSs == null) { return; }

        for (int j = 0; j < s.thingSs.Count; j++)
        {
            // Entries whose slot number lies outside the slot list are skipped.
            if (s.thingSs[j].slot < 0) { continue; }
            if (s.thingSs[j].slot >= slots.Count) { continue; }
            Slot slot = slots[s.thingSs[j].slot];
        }
    }

    public virtual void Spawn(Vector3 _pos, Quaternion _rot) { }

    public virtual void ChangeExp(float deltaExp) { }

    #region CONTROL

    public virtual void Aim(Vector3 aimPos) { }

    #endregion

    #region COMBAT

    /// <summary>
    /// Expects the item to carry a Mass stat. The weight is unit mass × quantity. For example, 3
    /// units of 2 kg with 35 of 40 already carried makes 41 &gt; 40, so the add is refused.
    /// </summary>
    public override bool AddSiS(SlotItemS _siS)
    {
        StatS weight = StatStatic.Get(_siS.statSs, StatType.Mass);
        if (weight.c * _siS.GetQuantity() + curThingsMass > massCapa)
        {
            print("too heavy"); return false;
        }
        else
        {
            curThingsMass += weight.c * _siS.GetQuantity();
            s.thingSs.AddSlotItemS(_siS, _siS.GetQuantity());
            print("" + weight.c + "/" + curThingsMass);
            return true;
        }
    }

    /// <summary>
    /// Subtracts the same unit mass × quantity as AddSiS adds, then removes the entry by reference.
    /// </summary>
    public override void DumpSiS(SlotItemS _siS)
    {
        StatS weight = StatStatic.Get(_siS.statSs, StatType.Mass);
        curThingsMass -= weight.c * _siS.GetQuantity();
        s.thingSs.Remove(_siS);
    }

    #endregion
    #region ITransactable

    public override List<SlotItemS> GetSiSs() { return s.thingSs; }

    public override string GetGold()
    {
        return "" + s.gold + "G";
    }

    public override void Setgold(float _gold)
    {
        s.gold = _gold;
    }

    #endregion
}
