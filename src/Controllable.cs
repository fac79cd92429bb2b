/*
 * Base component for controllable actors. It holds their stats, slots, buffs, match records and a
 * mass-limited inventory. Most control and combat entry points are empty virtual hooks that
 * subclasses fill in. The shared logic covers levelling for a Pawn, inventory transactions that
 * re-link weapon ammo, physically holding and throwing an interactable, and deciding local
 * ownership. Hold starts a per-frame coroutine that only ThrowHoldingItr stops, so the two must be
 * used as a pair. curThingsMass changes through UpdateCurThingsMass, AddMass and subclass
 * overrides, and CheckMass compares it with massCapa.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

public class Controllable : Actor, IDestroyable, ITransactable
{
    [FoldoutGroup("Controllable")]
    public bool isExposed;

    [FoldoutGroup("Controllable")]
    public State state;

    [FoldoutGroup("Controllable")]
    public Animator anim;

    [FoldoutGroup("Controllable")]
    public Body body;

    [FoldoutGroup("Controllable")]
    public Skin skin;

    [FoldoutGroup("Controllable")]
    public AudioSource aSource;

    [FoldoutGroup("Controllable")]
    public List<StatR> statRs;

    [FoldoutGroup("Controllable")]
    public List<Slot> slots;

    [FoldoutGroup("Controllable")]
    public List<Thing> btnThings;

    [FoldoutGroup("Controllable")]
    public List<Skill> equipedSkills;

    [FoldoutGroup("Controllable")]
    public List<Buff> buffs = new List<Buff>();

    [HideInInspector]
    public bool isLocal;

    [HideInInspector]
    public int startingIdx;

    [HideInInspector]
    public UiControl control;

    [HideInInspector]
    public Vector3 relVel;

    [HideInInspector]
    public StatS hp;

    [HideInInspector]
    public StatS mp;

    [HideInInspector]
    public StatS stamina;

    [HideInInspector]
    public UiMarkController uiMarkCtrl;

    [HideInInspector]
    public UiMark uiMark;

    [HideInInspector]
    public float totalDefense;

    [HideInInspector]
    public Faction faction;

    [HideInInspector]
    public float massCapa;

    [HideInInspector]
    public float curThingsMass;

    #region RECORD
    [FoldoutGroup("Controllable")]
    public float score;

    [FoldoutGroup("Controllable")]
    public float spawnTime;

    [FoldoutGroup("Controllable")]
    public int kills;

    [FoldoutGroup("Controllable")]
    public int deaths;

    [FoldoutGroup("Controllable")]
    public float scoreByDmg;

    [FoldoutGroup("Controllable")]
    public float scoreByKill;

    #endregion

    [HideInInspector]
    public Ai ai;

    [HideInInspector]
    public bool canChangeSI = true;

    protected Interactable holdingItr;

    protected Coroutine holdingCoroutine;

    protected List<Shot> lockedOnShots = new List<Shot>();

    /// <summary>
    /// spawnTime is stamped here. The animator is searched for among the children only when none
    /// was assigned in the inspector.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        spawnTime = Time.time;

        uiMarkCtrl = GetComponentInChildren<UiMarkController>();

        if (anim == null)
        {
            anim = GetComponentInChildren<Animator>();
        }
    }

    public enum State { Relax, StandBy, Idle, Sprint, Aim, Reload, Crouch, Air, OnWater, Swim, Dive, OnLadder, KnockBack, Dead, Fly, Evade, Hitted, Ragdolled, StandingUp, Accel, Decel, Boost }

    public virtual void Respawn() { }

    public virtual void Respawn(int _lv, Vector3 _pos, Quaternion _rot) { }

    public virtual void Toggle(bool _isOn) { }

    public virtual void OnRoundReset() { }

    public virtual void SetFaction(Faction _faction) { }

    public virtual void SetState(State _state) { }

    public virtual SlotItem UseSlotItem(SlotItemS _siS = null) { return null; }

    // A thing traded away from its slot: the slot lets it go and it returns to the pool.
    public virtual void RemoveSiFromSlotByUiPlayer(SlotItem _si, System.Action act_onComplete)
    {
        slots.Find(x => x.si == _si).ClearSlotItemInThisSlot(act_onComplete, Slot.ClearType.ToOther);
        PoolManager.ins.ReturnObjToPool(_si.tr);
    }

    public virtual void ApplyInput(Vector2 _move, Vector2 _look, float _deltaT) { }

    /// <summary>
    /// _idx must be a valid index into btnThings, and an empty entry yields null. The base version
    /// ignores the target actor and the option index and uses the thing with no target.
    /// </summary>
    public virtual SlotItem ToggleBtnSlotItem(int _idx, bool _isOn, Actor _targetActor = null, int optIdx = 0)
    {
        if (btnThings[_idx] != null)
        {
            return btnThings[_idx].Use(null, _isOn);
        }
        else
        {
            return null;
        }
    }

    public virtual void ToggleDefence(bool _isOn) { }

    public virtual void ToggleAccel(bool _isOn) { }

    public virtual void ToggleDecel(bool _isOn) { }

    public virtual void ToggleBoost(bool _isOn) { }

    public virtual void ToggleSprint(bool _isOn) { }

    public virtual void ToggleCrouch(bool _isOn) { }

    public virtual void Dash() { }

    public virtual void Evade() { }

    public virtual void Jump() { }

    public virtual void Reload() { }

    public virtual void ToLastCheckPoint() { }

    public virtual bool AddSiS(SlotItemS _siS)
    {
        return false;
    }

    public virtual void DumpSiS(SlotItemS _siS) { }

    /// <summary>
    /// Only the owning client gains experience. For a Pawn, exp is cumulative. The level rises
    /// while exp meets the threshold from JMethod.GetGeometricSequenceSum(100, 1.05f, level), and
    /// each level gained adds one skill point. Because of the loop, one large gain can raise
    /// several levels at once. A Ride gains nothing here.
    /// </summary>
    public virtual void AddExp(float _exp)
    {
        if (!isLocal) { return; }

        if (this is Pawn)
        {
            Pawn pawn = (Pawn)this;
            pawn.s.exp += _exp;

            //lv up
            while(true)
            {
                int curLv = pawn.s.l;
                float lvUpExp = JMethod.GetGeometricSequenceSum(100, 1.05f, curLv);
                if(pawn.s.exp >= lvUpExp)
                {
                    pawn.s.l++;
                    pawn.s.skillPoint++;
                    print("level up " + pawn.s.l);
                }
                else
                {
                    break;
                }
            }
        }
        else if (this is Ride)
        {

        }
    }

    public virtual void OnSSetted() { }

    #region COMBAT

    public virtual void OnEnemyShotFired(Shot _shot) { }

    public virtual void OnEnemyShotMissed(Shot _shot) { }

    public virtual void OnHit(DmgInfo _d) { }

    public virtual void OnDie(Die.Type _type, PhotonPlayer _killer, Vector3 _force) { }

    // A blocked hit (a shield or a shield hit box) tells the attacker, whose blow bounces off.
    public virtual void OnBlock(DmgInfo _d)
    {
        // _d.from can be empty, and then nobody is told about the block.
        if (_d.from)
        {
            _d.from.OnBlocked(_d);
        }
    }

    public virtual void OnBlocked(DmgInfo _d) { }

    #endregion

    public virtual void SyncRecord() { }

    /// <summary>
    /// Recomputes from scratch, so the total always matches the given list; a stack weighs its
    /// unit mass times its quantity, and items without a Mass stat add nothing.
    /// </summary>
    protected virtual void UpdateCurThingsMass(List<SlotItemS> _siSs)
    {
        curThingsMass = 0;
        for (int i = 0; i < _siSs.Count; i++)
        {
            StatS weight = StatStatic.Get(_siSs[i].statSs, StatType.Mass);
            if(weight != null)
            {
                curThingsMass += weight.c * _siSs[i].GetQuantity();
            }
        }
    }

    public virtual void Hold(Interactable _itr, Interaction.Hold _holdItr)
    {
        // One thing is held at a time, so the loop ThrowHoldingItr stops is the only one.
        if (holdingItr != null) return;
        print("hold...");
        holdingCoroutine = StartCoroutine(IEnum_hold(_itr, _holdItr));
    }
    /// <summary>
    /// Runs every frame until ThrowHoldingItr stops it. It records the object's orientation
    /// relative to this actor and moves it to layer 10. It makes its rigidbody dynamic,
    /// gravity-free and heavily damped. Each frame it then either lets the mouse turn the object or
    /// keeps its relative orientation, and pulls it toward a point offsetFromCam in front of the
    /// camera.
    /// </summary>
    protected virtual IEnumerator IEnum_hold(Interactable _itr, Interaction.Hold _holdItr)
    {
        holdingItr = _itr;

        Transform camTr = control.curCam.camTr;
        Rigidbody itrRg = _itr.GetComponent<Rigidbody>();

        // rotDif starts as a look rotation with world up, built from the turn between the actor's
        // forward and the object's forward.
        Quaternion rotDif = Quaternion.LookRotation(Quaternion.FromToRotation(tr.forward, _itr.tr.forward) * Vector3.forward, Vector3.up);
        _itr.gameObject.layer = 10;
        itrRg.drag = 5;
        itrRg.angularDrag = 5;
        itrRg.useGravity = false;
        itrRg.isKinematic = false;

        bool isItrClicked = false;

        while (true)
        {
            //Rotate itr
            if (Input.GetMouseButtonDown(0))
            {
                Ray ray = control.curCam.cam.ScreenPointToRay(Input.mousePosition);
                // Rotation mode starts only when a press hits something on layer 20 within 30
                // units, because the mask 1 << 20 selects that one layer. It stays on until the
                // button is released.
                if (Physics.Raycast(ray, out RaycastHit hit, 30f, 1 << 20))
                {
                    isItrClicked = true;
                }
                else
                {
                    isItrClicked = false;
                }
            }
            if(Input.GetMouseButtonUp(0))
            {
                isItrClicked = false;
            }

            if (isItrClicked)
            {
                // Camera look is switched off so the same mouse motion turns the object instead of
                // the view.
                control.curInput.isLookEnable = false;

                // Mouse deltas are scaled by 500 and frame time, then applied around the actor's
                // up and right axes in world space.
                float m_x = Input.GetAxis("Mouse X") * 500f * Time.deltaTime;
                float m_y = Input.GetAxis("Mouse Y") * 500f * Time.deltaTime;
                _itr.tr.Rotate(tr.up, -m_x, Space.World);
                _itr.tr.Rotate(tr.right, m_y, Space.World);

                // The object's rotation is re-expressed in the actor's frame, so it keeps this
                // orientation after the drag ends.
                rotDif = Quaternion.Inverse(tr.rotation) * _itr.tr.rotation;
            }
            else
            {
                control.curInput.isLookEnable = true;

                // The object follows the actor's rotation, so it turns with the holder.
                itrRg.rotation = tr.rotation * rotDif;
            }

            // The pull acts like a spring, with force equal to 30 times the gap and the drag of 5
            // set above damping it. For example, an object 2 units from the target is pushed with
            // a force of 60 toward it.
            Vector3 targetPos = camTr.position + camTr.forward * _holdItr.offsetFromCam;

            //item moves to target position with smooth
            itrRg.AddForce((targetPos - itrRg.position) * 30f);

            // Resumes next frame. The loop has no exit of its own.
            yield return null;
        }
    }

    public virtual void ThrowHoldingItr(Vector3 _force)
    {
        // Expects an active hold, because holdingCoroutine and holdingItr are set only through
        // Hold.
        StopCoroutine(holdingCoroutine);
        // The loop may have stopped while the mouse turned the object, with the camera look off.
        control.curInput.isLookEnable = true;

        // Drag drops to 0.2, angular drag to 1, and gravity comes back on, so the added force
        // sends the object flying in a normal arc.
        Rigidbody rg = holdingItr.GetComponent<Rigidbody>();
        rg.drag = 0.2f;
        rg.angularDrag = 1;
        rg.useGravity = true;
        rg.AddForce(_force);

        // Clearing this lets Hold accept a new object.
        holdingItr = null;
    }

    public virtual void DropHoldingItr()
    {
        
    }

    protected virtual void EnterToWater(Water _water) { }

    protected virtual void ExitFromWater(Water _water) { }

    /// <summary>
    /// Counts as local only when a PhotonView exists, belongs to this client and is not a scene
    /// view. A scene-owned object is treated as remote even on the client that owns it. The result
    /// is also cached in isLocal.
    /// </summary>
    protected bool IsLocal()
    {
        if(!pView)
        {
            isLocal = false;
        }
        else if (pView.isMine)
        {
            if (pView.isSceneView)
            {
                isLocal = false;
            }
            else
            {
                isLocal = true;
            }
        }
        else
        {
            isLocal = false;
        }

        return isLocal;
    }

    /// <summary>
    /// Called over Photon so that every client stores the same starting index.
    /// </summary>
    [PunRPC]
    public virtual void Rpc_syncStartingIdx(int _idx)
    {
        startingIdx = _idx;
    }

    #region ITransactable

    public virtual List<SlotItemS> GetSiSs() { return null; }

    /// <summary>
    /// The owner sees a localized label from JLang. Other viewers see the name shown by this
    /// actor's mark controller.
    /// </summary>
    public virtual string GetName()
    {
        if(isLocal)
        {
            return JLang.Get("Inventory", "인벤토리");
        }
        else
        {
            return uiMarkCtrl.displayedName;
        }
    }

    public virtual string GetGold()
    {
        return "bbbbb";
    }

    public virtual string GetMass()
    {
        // Produces text such as "12.5 / 40KG".
        return curThingsMass + " / " + massCapa + "KG";
    }

    /// <summary>
    /// The capacity itself is allowed. With 30 carried and a capacity of 40, a mass of 10 passes
    /// and 10.1 fails.
    /// </summary>
    public virtual bool CheckMass(float _mass)
    {
        if (_mass + curThingsMass > massCapa) { return false; }
        else { return true; }
    }

    /// <summary>
    /// Adds without any capacity check, and a negative value subtracts.
    /// </summary>
    public void AddMass(float _mass)
    {
        curThingsMass += _mass;
    }

    /// <summary>
    /// Transaction.Transact does the move. If it did not exceed the mass capacity and the item is
    /// ammo, each WeaponA or WeaponB slot whose weapon uses that ammo is pointed at the remaining
    /// stack, or at null when none remains. The owner also has that slot's shortcut refreshed.
    /// Other slot types are left alone.
    /// </summary>
    public virtual TransactionInfo Transact(ITransactable _to, SlotItemS _siS, int _qunatity)
    {
        TransactionInfo info = Transaction.Transact(this, _to, _siS, _qunatity);

        if(!info.isExceedMassCapa)
        {
            if(_siS.p is Ammo)
            {
                for (int i = 0; i < slots.Count; i++)
                {
                    Slot slot = slots[i];
                    switch (slot.type)
                    {
                        case Slot.Type.WeaponA:
                        case Slot.Type.WeaponB:
                            if(slot.si != null)
                            {
                                // The cast relies on WeaponA and WeaponB slots holding WeaponBase
                                // items.
                                WeaponBase wb = (WeaponBase)slot.si;
                                if (wb.ammo == _siS.p)
                                {
                                    if (info.siSToBeRemained != null) { print("1");  wb.SetAmmoS(info.siSToBeRemained); }
                                    else { print("2"); wb.SetAmmoS(null); }

                                    if (isLocal)
                                    {
                                        UiShortCutManager.ins.UpdateShortcut(i);
                                    }
                                }
                            }
                            break;
                    }
                }
            }
        }

        return info;
    }

    /// <summary>
    /// Slot numbers of 1000 or more are refused. Below that, the number indexes slots directly. The
    /// result is true only when that slot held an item, which is then cleared, pooled and has its
    /// shortcut refreshed.
    /// </summary>
    public virtual bool TryRemoveSiFromSlotByUiPlayer(SlotItemS _siS)
    {
        if (_siS.slot < 1000)
        {
            SlotItem si_toBeRemoved = slots[_siS.slot].si;
            if (si_toBeRemoved != null)
            {
                RemoveSiFromSlotByUiPlayer(si_toBeRemoved, null);
                UiShortCutManager.ins.UpdateShortcut(_siS.slot);
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            return false;
        }
    }

    public virtual void Setgold(float _gold) { }

    #endregion
}
