/*
 * RideS holds a ride's saveable state: path, level, stats, item entries, buffs, faction and pose.
 * Ride is a Controllable that a pawn boards. GetIn parents and hides the rider and, for a local
 * rider, hands controls, camera and hud to the ride and builds its weapons. GetOut reverses this
 * at root_getOut. Slot items are merged into s.thingSs by path before each is instanced on its
 * saved button.
 */
using System.Collections.Generic;
using UnityEngine;


[System.Serializable]
public class RideS {
    /// <summary>
    /// Runtime back-reference, left out of serialization.
    /// </summary>
    [System.NonSerialized, HideInInspector] public Ride p;
    public string path;
    public int lv;
    public float capacity;
    public List<StatS> stats;
    public List<SlotItemS> thingSs;
    public List<BuffS> buffSs;
    public string data;
    [HideInInspector] public Faction faction;
    [HideInInspector] public Vector3 pos;
    [HideInInspector] public Quaternion rot;
}

public class Ride : Controllable {
    [SerializeField] bool showRideInfo;
    [SerializeField] Transform root_getOut;
    [SerializeField] GameObject rootGo_staticCols;
    [SerializeField] GameObject rootGo_movingCols;

    public RideS s;
    public UiRideHud hud;
    [HideInInspector] public Pawn rider;
    [HideInInspector] public Vector3 relAngVel;

    [SerializeField] List<SlotItem> slotItems;

    public virtual void GetIn(Pawn _rider) {
        rider = _rider;

        // Parenting at the ride's origin keeps the hidden rider travelling with it.
        rider.tr.SetParent(tr);
        rider.tr.localPosition = Vector3.zero;
        rider.tr.localRotation = Quaternion.identity;
        rider.gameObject.SetActive(false);
        // The body, which a pawn detaches from itself, hides with it.
        rider.body.gameObject.SetActive(false);

        if (_rider.isLocal) {
            enabled = true;
            print("fix");
            rg.isKinematic = false;
            // Its weapons get ready for this client and it takes the controls with its own camera and hud.
            isLocal = true;
            InitThings();
            UiControl.ins.Init(this, null, GetComponentInChildren<Cam>(true));
            if (hud) hud.gameObject.SetActive(true);
        }
    }
    public virtual void GetOut() {
        rider.tr.SetParent(null);
       rider.tr.position = root_getOut.position;
        rider.tr.rotation = root_getOut.rotation;

        rider.gameObject.SetActive(true);
        rider.body.gameObject.SetActive(true);

        if (rider.isLocal) {
            enabled = false;
            control.enabled = false;
            control.curCam.camRoot.gameObject.SetActive(false);
            rg.isKinematic = true;
            print("fix");
            // The controls go back to the rider, with its own (first-person) camera.
            isLocal = false;
            if (hud) hud.gameObject.SetActive(false);
            UiControl.ins.Init(rider, rider.GetComponentInChildren<Cam>(true));
        }

        // Cleared last because the local branch above still reads rider.
        rider = null;
    }

    /// <summary>
    /// A saved entry with the item's path becomes a fresh template copy keeping level, slot and
    /// button; a missing entry is appended.
    /// </summary>
    void UpdateThings() {
        for(int i_ = 0; i_ < slotItems.Count; i_++) {
            var si_ = slotItems[i_];
            var ss_ = s.thingSs.Find(x => x.path == si_.name);

            if (ss_ != null) {
                print(ss_.path);
                var newS_ = si_.s.Duplicate();
                newS_.l = ss_.l;
                newS_.slot = ss_.slot;
                newS_.btn = ss_.btn;
                s.thingSs[s.thingSs.IndexOf(ss_)] = newS_;
            }
            else s.thingSs.Add(si_.s.Duplicate());
        }
    }

    // Each of the ride's weapons takes its saved entry, on its button.
    protected void InitThings() {
        UpdateThings();
        for (int i_ = 0; i_ < slotItems.Count; i_++) {
            var ss_ = s.thingSs.Find(x => x.path == slotItems[i_].name);
            // UpdateThings added an entry for every slot item by this same name, so Find returns
            // one here.
            btnThings[ss_.btn] = (Thing)slotItems[i_].InitInstance(this, ss_);
        }
    }

    // GameManager sends this to a ride it spawns for the local player (race).
    [PunRPC] void Rpc_syncFaction(int _faction) {
        faction = (Faction)_faction;
    }

    public override List<SlotItemS> GetSiSs() { return s.thingSs; }

    public override string GetName() { return fullName.ToStr(); }

    void ClearThings() {
        s.thingSs.Clear();
    }
}
