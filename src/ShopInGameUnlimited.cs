/*
 * A trading actor with a fixed stock and no gold or mass limits. At Start, Init turns each
 * configured Item into a SlotItemS copy owned by this shop and keeps it in siSs. It then shows the
 * button and wires its click to open the player's transaction UI. Transact passes the move to
 * Transaction.Transact. After an ammo move, it points each equipped weapon that uses that ammo at
 * the resulting item state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class ShopInGameUnlimited : Actor, ITransactable
{
    /// <summary>
    /// The most recent instance to run Awake becomes ins; a second shop would replace the first.
    /// </summary>
    public static ShopInGameUnlimited ins;

    [SerializeField] private Button btn;

    [SerializeField] private List<Item> items;
    public float buyPriceFactor = 0.5f;

    [Serializable]
    public class Item
    {
        public SlotItem p;
        public StatS price;
        public int lv = 1;
        public int quantity = 1;
    }

    private List<SlotItemS> siSs = new List<SlotItemS>();

    protected override void Awake()
    {
        ins = this;
    }

    void Start()
    {
        Init();
    }

    /// <summary>
    /// Each call appends to siSs and adds another click listener, so Init is expected to run once,
    /// from Start.
    /// </summary>
    public void Init()
    {
        for (int i = 0; i < items.Count; i++)
        {
            // Each entry starts from a Duplicate of the prefab's state, so the stock never edits
            // the prefab's own SlotItemS.
            SlotItemS siS = items[i].p.s.Duplicate();
            siS.l = items[i].lv;
            siS.price = items[i].price;
            siS.SetQuantity(items[i].quantity);
            // Setting owner to this shop marks the copies as shop stock for the transaction code.
            siS.owner = this;
            siS.p = items[i].p;
            siSs.Add(siS);
        }
        ShowButton();
        btn.onClick.AddListener(delegate
        {
            ShowTransationUI();
        });
    }

    public void ShowButton()
    {
        btn.gameObject.SetActive(true);
    }

    public void ShowTransationUI()  //트랜잭션 UI를 켜준다.
    {
        UiPlayer.ins.ToggleOn(UiPlayer.Type.Transaction, this, delegate { print("end"); });
    }
    public List<SlotItemS> GetSiSs()
    {
        return siSs;
    }

    public TransactionInfo Transact(ITransactable _to, SlotItemS _siS, int _qunatity)
    {
        // When the buyer lacks mass capacity (isExceedMassCapa), the result is returned without
        // the ammo refresh below.
        TransactionInfo transationInfo = Transaction.Transact(this, _to, _siS, _qunatity);

        if (!transationInfo.isExceedMassCapa)
        {
            // This branch casts the receiver to Controllable, so for ammo it expects _to to be a
            // Controllable.
            if (_siS.p is Ammo)
            {
                //해당 무기의 탄환 재적용 갱신.
                List<Slot> slots = ((Controllable)_to).slots;
                for (int j = 0; j < slots.Count; j++)
                {
                    Slot slot = slots[j];
                    // Only the two weapon slots are checked; every other slot type falls through
                    // to default.
                    switch (slot.type)
                    {
                        case Slot.Type.WeaponA:
                        case Slot.Type.WeaponB:
                            if (slot.si != null)
                            {
                                // A filled weapon slot is assumed to hold a WeaponBase.
                                WeaponBase _wp = (WeaponBase)slot.si; //무기의 탄약형식이 같으면
                                if (_wp.ammo == _siS.p)
                                {
                                    // When the ammo merged into an existing stack, the weapon is
                                    // pointed at that stack; otherwise it gets the item state that
                                    // was moved.
                                    if (transationInfo.siSToBeStacked != null)
                                    {
                                        _wp.SetAmmoS(transationInfo.siSToBeStacked);
                                    }
                                    else
                                    {
                                        _wp.SetAmmoS(transationInfo.siSToBeMoved);
                                    }

                                    // The shortcut bar is only refreshed for the local player,
                                    // using the slot index j.
                                    if (((Controllable)_to).isLocal)
                                    {
                                        UiShortCutManager.ins.UpdateShortcut(j);
                                    }
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
        }
        return transationInfo;
    }

    public String GetName()
    {
        return fullName.ToStr();
    }
    public string GetGold()
    {
        return string.Empty;
    }

    public string GetMass()
    {
        return string.Empty;
    }

    /// <summary>
    /// Any mass is accepted, and Setgold and AddMass do nothing, so the shop never runs out of gold
    /// or space.
    /// </summary>
    public bool CheckMass(float _mass)
    {
        return true;
    }

    public void Setgold(float _gold)
    {

    }

    public void AddMass(float _mass)
    {
    }
}
