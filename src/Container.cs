/*
 * Holds a list of item records that players and AI take from, either built locally from configured
 * ThingInfo entries or received as JSON through Photon. Interactable.OnInteract calls
 * OnInteractionStart through the subscribed event to lock the container. An Interaction.Action
 * then reaches OnAction, which either opens the transaction UI and unlocks on close, or refills
 * ammo. Availability and item lists travel through the Rpc_ methods, which run by RPC when
 * isNetSync is set and are called directly otherwise. Transfers go through Transact, and CheckMass
 * both tests and books mass against massCapa.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

public class Container : Actor, ITransactable
{
    /// <summary>
    /// Selects the behaviour of OnInteractionStart and OnAction: a lockable shared inventory or a
    /// local ammo refill point.
    /// </summary>
    public Type type;
    public enum Type
    {
        NetContainer,
        NoNetAmmoRefill,
    }
    /// <summary>
    /// Designer-set entries that are copied into thingSs at Start only when isNetSync is false.
    /// </summary>
    public List<ThingInfo> thingInfos;
    /// <summary>
    /// Live item records: emptied in Awake, rebuilt in Start, replaced wholesale by Rpc_syncThings,
    /// and handed out by reference through GetSiSs.
    /// </summary>
    public List<SlotItemS> thingSs;

    [SerializeField] UiMarkController uiMarkCtrl;

    Interactable interatable;

    /// <summary>
    /// Running mass booked by CheckMass; within this class only CheckMass changes it.
    /// </summary>
    float curThingsMass;

    /// <summary>
    /// False while a player uses the container; set only through Rpc_syncIsAvailable, which also
    /// mirrors it into the Interactable's isOnInteracting.
    /// </summary>
    public bool isAvailable = true;
    public bool isNetSync = true;
    public bool isResetBySceneSetter = true;
    /// <summary>
    /// Upper bound for curThingsMass, checked in CheckMass.
    /// </summary>
    [SerializeField] float massCapa = 99999;
    protected override void Awake()
    {
        base.Awake();
        pView = GetComponent<PhotonView>();
        interatable = GetComponentInChildren<Interactable>();
        uiMarkCtrl = GetComponentInChildren<UiMarkController>();
        // Empties any serialized entries so that Start is the only source of items.
        thingSs.Clear();
    }

    private void Start()
    {
        // Without a GameManager the container is left inert: no UI mark, no registration, no
        // interaction hook and no items.
        if (GameManager.ins == null)
        {
            return;
        }

        if (uiMarkCtrl)
        {
            uiMarkCtrl.Init(JLang.ToStr(fullName), icon);
        }

        GameManager.ins.OnSceneActorSpawn(this);

        // Subscribing here makes Interactable.OnInteract defer its busy check to
        // OnInteractionStart.
        interatable.e_onInteractStart += OnInteractionStart;

        if (!isNetSync)
        {
            for (int i = 0; i < thingInfos.Count; i++)
            {
                ThingInfo thingInfo = thingInfos[i];
                // Each record comes from Duplicate on the configured thing's data, then gets this
                // container as owner, its prefab loaded from its path, and the configured
                // quantity.
                SlotItemS thingS = thingInfo.thing.s.Duplicate();
                thingS.owner = this;
                thingS.p = Resources.Load<SlotItem>(thingS.path);
                ActorStatic.SetQuantity(thingS, thingInfo.quantity);
                thingSs.Add(thingS);
            }
        }
        else
        {
            // 만약 새로 만들어 낼 것이라면,
            if (pView.instantiationData != null)
            {
                // The first instantiation data element must be a JSON string of the item list;
                // owner and prefab are set on each record after parsing.
                thingSs = JsonConvert.DeserializeObject<List<SlotItemS>>((string)pView.instantiationData[0]);
                for (int i = 0; i < thingSs.Count; i++)
                {
                    thingSs[i].owner = this;
                    thingSs[i].p = Resources.Load<SlotItem>(thingSs[i].path);
                }
            }
            else
            {
                // A networked container spawned without instantiation data has no item list, so it
                // hides itself.
                gameObject.SetActive(false);
            }
        }
    }


    private void OnDisable()
    {
        // Only the Photon owner reports the removal to GameManager; other clients skip it.
        if (pView && pView.isMine)
        {
            GameManager.ins.OnSceneActorDestoryed(this);
        }
    }

    public override void OnDestroy()
    {
        if (pView && pView.isMine)
        {
            GameManager.ins.OnSceneActorDestoryed(this);
        }
    }

    /// <summary>
    /// Waiting and Finish lock the container and Ready unlocks it; the false second argument skips
    /// broadcasting items on these state changes.
    /// </summary>
    public override void OnGameStateChaged(GameManager.State _state)
    {
        switch (_state)
        {
            case GameManager.State.Waiting:
            case GameManager.State.Finish:
                ToggleInNetwork(false, false);
                break;
            case GameManager.State.Ready:
                ToggleInNetwork(true, false);
                break;
            default:
                break;
        }
    }


    /// <summary>
    /// Appends the record without any mass check and reports false to the caller.
    /// </summary>
    public bool AddSiS(SlotItemS _siS)
    {
        bool isDrop = false;
        thingSs.Add(_siS);
        return isDrop;
    }

    /// <summary>
    /// Moves weapons the receiver lacks, and any ammo, into _to in list order for as long as
    /// _to.CheckMass accepts the mass; does nothing while the container is in use.
    /// </summary>
    public void GetThingsForAI(ITransactable _to, float _massMax)
    {
        if (!isAvailable)
        {
            return;
        }

        // toThings is the receiver's live list, so adding to it transfers the item directly.
        List<SlotItemS> toThings = _to.GetSiSs();

        for (int i = 0; i < thingSs.Count; i++)
        {
            SlotItemS thingS = thingSs[i];
            if (thingS.p is WeaponBase)
            {
                // A weapon counts as already held when the receiver has a record with the same
                // path and l; such weapons stay here.
                SlotItemS overLapedWeapon = toThings.Find(x => x.path == thingS.path && x.l == thingS.l);
                if (overLapedWeapon == null)
                {
                    // current mass check
                    if (_to.CheckMass(ActorStatic.GetMass(thingS)))
                    {
                        // _to.CheckMass has already booked the mass on acceptance; i-- keeps the
                        // loop on the record that slid into this index after Remove.
                        thingS.owner = _to as Actor;
                        toThings.Add(thingS);
                        thingSs.Remove(thingS);
                        i--;
                    }
                    else
                    {
                        // 인벤토리에 더 약한 무기가 있는지 체크
                        SlotItemS weakerWeapon = (_to as Actor).GetComponent<Ai>().GetWeakerWeapon(thingS.p as WeaponBase);

                        // When the weapon does not fit, a weaker one the AI holds is handed back,
                        // its mass is unbooked from _to and booked here, the heavier weapon stays
                        // in the container, and the loop ends.
                        if (weakerWeapon != null)
                        {
                            // 더 약한 무기가 있다면, 컨테이너로 돌려놓음
                            weakerWeapon.owner = this;
                            toThings.Remove(weakerWeapon);
                            // Passing a negative mass unbooks it from the receiver's total.
                            _to.CheckMass(-ActorStatic.GetMass(weakerWeapon));
                            // The result is not checked; the weapon is added to the list below
                            // either way.
                            CheckMass(ActorStatic.GetMass(weakerWeapon));
                            thingSs.Add(weakerWeapon);
                        }
                        break;
                    }
                }
            }
            else if (thingS.p is Ammo)
            {
                // Ammo is taken regardless of what the receiver already holds; the first ammo
                // record that does not fit ends the whole pass.
                if (_to.CheckMass(ActorStatic.GetMass(thingS)))
                {
                    thingS.owner = _to as Actor;
                    toThings.Add(thingS);
                    thingSs.Remove(thingS);
                    i--;
                }
                else
                {
                    break;
                }
            }
        }
    }



    /// <summary>
    /// Gate run by Interactable.OnInteract through e_onInteractStart; returning false stops the
    /// interaction before any progress bar or popup.
    /// </summary>
    public bool OnInteractionStart()
    {
        switch (type)
        {
            case Type.NetContainer:
                switch (GameManager.ins.state)
                {
                    case GameManager.State.Waiting:
                    case GameManager.State.Finish:
                        Jui.ins.ShowToast(Jui.Type.Error, JLang.Get("Not available now.", "지금은 사용할 수 없습니다."), 2, false);
                        return false;
                    default:
                        if (isAvailable)
                        {
                            // Locks the container for everyone before the UI opens, so a second
                            // player is refused until OnAction's close callback unlocks it.
                            ToggleInNetwork(false);
                            return true;
                        }
                        else
                        {
                            Jui.ins.ShowToast(Jui.Type.Error, JLang.Get("Occupied by other player. try again later.", "다른 플레이어가 사용 중 입니다. 잠시 후 다시 시도하세요"), 2, false);
                            return false;
                        }
                }
            // The refill point never locks; the refill itself happens in OnAction.
            case Type.NoNetAmmoRefill:
                print("OnInteractionStart");
                return true;
        }

        return true;
    }
    /// <summary>
    /// Reached through Interaction.Action's SendMessageUpwards after the progress bar completes.
    /// </summary>
    public void OnAction(Interaction _interaction)
    {
        switch (type)
        {
            case Type.NetContainer:
                // The close callback unlocks the container and, since it is then available,
                // broadcasts the possibly changed item list.
                UiPlayer.ins.ToggleOn(UiPlayer.Type.Transaction, this, () => { ToggleInNetwork(true); });
                break;
            case Type.NoNetAmmoRefill:
                // _interaction.ctrl is set by Interaction.Action.Start before the message is sent.
                Pawn pawn = (_interaction.ctrl as Pawn);
                for (int i = 0; i < pawn.slots.Count; i++)
                {
                    SlotItem si = pawn.slots[i].si;
                    if (si != null && si is WeaponBase)
                    {
                        WeaponBase wp = (WeaponBase)si;
                        // Each weapon in the pawn's slots gets its ammo reinitialized; empty slots
                        // and other items are skipped.
                        wp.InitAmmoS(true);
                    }
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Availability goes out as an RPC to all clients when networked, or is applied locally. Items
    /// follow only when isAvailable reads true afterwards and _isSyncThing is set. On the local
    /// path isAvailable then equals _isAvailable, so locking sends no items while unlocking does.
    /// </summary>
    public void ToggleInNetwork(bool _isAvailable, bool _isSyncThing = true)
    {
        if (isNetSync)
        {
            pView.RPC("Rpc_syncIsAvailable", PhotonTargets.All, _isAvailable);
        }
        else
        {
            Rpc_syncIsAvailable(_isAvailable);
        }

        if (isAvailable && _isSyncThing)
        {
            Sync_things();
        }
    }

    /// <summary>
    /// Serializes the whole list to JSON each time, so receivers replace their copy rather than
    /// merge into it.
    /// </summary>
    public void Sync_things()
    {
        if (isNetSync)
        {
            pView.RPC("Rpc_syncThings", PhotonTargets.All, JsonConvert.SerializeObject(thingSs));
        }
        else
        {
            Rpc_syncThings(JsonConvert.SerializeObject(thingSs));
        }
    }

    /// <summary>
    /// Answers a sync request by pushing current availability and items to every client except this
    /// one.
    /// </summary>
    [PunRPC] void Rpc_requestSync()
    {
        pView.RPC("Rpc_syncIsAvailable", PhotonTargets.Others, isAvailable);
        pView.RPC("Rpc_syncThings", PhotonTargets.Others, JsonConvert.SerializeObject(thingSs));
    }
    [PunRPC] void Rpc_syncIsAvailable(bool _isAvailable)
    {
        // Keeps the Interactable's busy flag the inverse of availability.
        interatable.isOnInteracting = !_isAvailable;
        isAvailable = _isAvailable;
    }

    [PunRPC] void Rpc_syncThings(string _data)
    {
        // The incoming list replaces the old one; each record then gets its prefab reloaded from
        // its path and this container as owner.
        thingSs = JsonConvert.DeserializeObject<List<SlotItemS>>(_data);
        for (int i = 0; i < thingSs.Count; i++)
        {
            SlotItemS thingS = thingSs[i];
            thingS.p = Resources.Load<SlotItem>(thingS.path);
            thingS.owner = this;
        }
    }

    /// <summary>
    /// Returns the live list, not a copy, so callers such as GetThingsForAI change the container's
    /// contents directly.
    /// </summary>
    public List<SlotItemS> GetSiSs()
    {
        return thingSs;
    }

    public string GetName()
    {
        return JLang.ToStr(fullName);
    }
    /// <summary>
    /// The container shows no gold and no mass total; both getters return empty text.
    /// </summary>
    public string GetGold()
    {
        return string.Empty;
    }

    public string GetMass()
    {
        return string.Empty;
    }

    public TransactionInfo Transact(ITransactable _to, SlotItemS _siS, int _qunatity)
    {
        // Transaction.Transact does the move and reports whether the mass capacity was exceeded;
        // the receiver's weapons are rebound to moved ammo only on success.
        TransactionInfo info = Transaction.Transact(this, _to, _siS, _qunatity);

        if (!info.isExceedMassCapa)
        {
            // if transactor is ammo
            if (_siS.p is Ammo)
            {
                // update weapon if the weapon is the weapon using the transacted ammo
                List<Slot> slots = (_to as Controllable).slots;
                // _to is cast to Controllable for its slots; only WeaponA and WeaponB slots whose
                // weapon uses this ammo prefab are touched.
                for (int i = 0; i < slots.Count; i++)
                {
                    Slot slot = slots[i];
                    switch (slot.type)
                    {
                        case Slot.Type.WeaponA:
                        case Slot.Type.WeaponB:
                            if (slot.si != null)
                            {
                                WeaponBase weapon = (WeaponBase)slot.si;
                                if (weapon.ammo == _siS.p)
                                {
                                    // When the ammo merged into an existing stack, the weapon
                                    // points at that stack; otherwise it points at the record that
                                    // was moved.
                                    if (info.siSToBeStacked != null)
                                    {
                                        weapon.SetAmmoS(info.siSToBeStacked);
                                    }
                                    else
                                    {
                                        weapon.SetAmmoS(info.siSToBeMoved);
                                    }
                                    if ((_to as Controllable).isLocal)
                                    {
                                        // i is the slot index, and it is also used as the shortcut
                                        // index for the local player's UI.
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
    /// Tests and books in one call. With massCapa 10 and curThingsMass 7, a mass of 4 gives 11 &gt;
    /// 10 and is refused with the total unchanged, while 3 gives exactly 10, is accepted and raises
    /// the total to 10. A negative mass lowers the total.
    /// </summary>
    public bool CheckMass(float _mass)
    {
        if (_mass + curThingsMass > massCapa)
        {
            return false;
        }
        curThingsMass += _mass;
        return true;
    }

    public void Setgold(float _gold)
    {
    }

    public void AddMass(float _mass)
    {
    }
}
