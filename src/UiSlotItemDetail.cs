/*
 * Shows the details of one selected slot item, or of a pawn, in a shared panel and chooses which
 * action buttons it offers. UpdateUi with an item stores the item view and its state in usi and
 * siS. It fills the level, name, description and stat texts, then picks a button set from the
 * stage mode and the panel type through ToggleBtns. ToggleBtns and the click handlers read those
 * stored fields, so an item UpdateUi must run before any buy, sell, repair or dump click. Repair
 * and dump change the item or its owner, then redraw this panel and UiPlayer.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UiSlotItemDetail : MonoBehaviour {
    /// <summary>
    /// Groups the panel's texts and buttons so they can be wired in the Inspector as one serialized
    /// block.
    /// </summary>
    [System.Serializable]
    public class R {
        public Text txt_lv;
        public Text txt_grade;
        public Text txt_name;
        public Text txt_description;
        public Text txt_stat;
        public Text txt_option;
        public Button btn_buy;
        public Button btn_sell;
        public Button btn_use;
        public Button btn_dump;
        public Button btn_repair;
        public Button btn_upgrade;
        public Button btn_checkIn;
        public Button btn_checkOut;
        public Text txt_buyPrice;
        public Text txt_sellPrice;
        public Text txt_repairPrice;
        public Text txt_upgradePrice;
        public Text txt_checkInPrice;
    }
    public static UiSlotItemDetail ins;

    public R r;
    /// <summary>
    /// Both are replaced on every item UpdateUi call and are what the button handlers act on;
    /// UpdateUi(Controllable) leaves them unchanged.
    /// </summary>
    UiSlotItem usi;
    SlotItemS siS;

    private void Awake () {
        ins = this;
    }

    public void UpdateUi(UiPlayer.Type _type, UiSlotItem _usi) {
        print("구매하고 나면 선택된 놈이 uis를 대체해야 함.." + _usi.siS.p.name);

        usi = _usi;
        siS = _usi.siS;
        SlotItem playerItem = usi.siS.p;
        r.txt_lv.text = "Lv." + siS.l;
        r.txt_name.text = JLang.ToStr(playerItem.fullName);
        // Only the Skill panel clears the grade text; other panel types keep whatever grade text
        // was there before.
        switch (_type) {
        case UiPlayer.Type.Skill:
            r.txt_grade.text = string.Empty;
            break;
        default:
            break;
        }
        r.txt_description.text = JLang.ToStr(playerItem.description);

        // The description text becomes the mastery requirement list when the item has one, and
        // otherwise the item description; when both are empty the text object is hidden.
        string desc_ = string.Empty;
        if(playerItem.requirement.masteries != null && playerItem.requirement.masteries.Count > 0) {
            string masteriesRequire_ = "마스터리 : ";
            for (int i = 0; i < playerItem.requirement.masteries.Count; i++) {
                // The first name gets no separator, so three masteries read as the label followed
                // by "A, B, C".
                if (i == 0) {
                    masteriesRequire_ += JLang.ToStr(MasteryStatic.GetInfo(playerItem.requirement.masteries[i]).name);    
                } else {
                    masteriesRequire_ += ", " + JLang.ToStr(MasteryStatic.GetInfo(playerItem.requirement.masteries[i]).name);        
                }
            }
            desc_ += masteriesRequire_;
        }

        if(desc_ ==string.Empty) {
            desc_ = JLang.ToStr(playerItem.description);
        }
        if (desc_ == null || desc_ == string.Empty) {
            r.txt_description.gameObject.SetActive(false);
        }
        else {
            r.txt_description.text = desc_;
            r.txt_description.gameObject.SetActive(true);
        }

        // Each stat becomes one line: its type, its current value c with up to two decimals, and
        // the gap between c and i. A stat with c 12.5 and i 10 reads "... : 12.5 ( + 2.5 )".
        string stat_ = string.Empty;
        if (siS.statSs != null) {
            for (int i = 0; i < siS.statSs.Count; i++) {
                StatS ss_ = siS.statSs[i];
                stat_ += ss_.t + " : " + ss_.c.ToString("0.##") + GetAdditionalValString(ss_.c - ss_.i, 2) + "\n";
            }
            r.txt_stat.text = stat_;
        }
        else{
            r.txt_stat.text = string.Empty;
        }

        string options_ = string.Empty;

        r.txt_option.text = options_;

        if (playerItem.buffsOnUse != null){
            for (int i = 0; i < playerItem.buffsOnUse.Count; i++) {

            }
            r.txt_option.text = options_;
        }

        // Tutorial and BattleRoyal hide every button whatever the panel type; other modes choose
        // by panel type.
        switch (Stage.ins.mode) {
            case Stage.Mode.Tutorial:
            case Stage.Mode.BattleRoyal:
                 ToggleBtns(false, false, false, false, false, false, false, false) ;
                 break;
            default:
                switch (_type) {
                case UiPlayer.Type.Invetory:
                    // The cast needs the inventory item to be a Thing, or it throws
                    // InvalidCastException. Hands get no buttons, food can be used or dumped, and
                    // anything else can only be dumped.
                    Thing thing = (Thing)siS.p;
                        switch (thing.type) {
                            case Thing.Type.Hand:
                                ToggleBtns(false, false, false, false, false, false, false, false) ;
                                break;
                            case Thing.Type.Food:
                                ToggleBtns(false, false, true, true, false, false, false, false) ;
                                break;
                            default:
                                ToggleBtns(false, false, false, true, false, false, false, false) ;
                                break;
                        }
                    break;
                case UiPlayer.Type.Safe:
                        // Reads the item UiPlayer has selected rather than _usi: slot 1000 offers
                        // check-in, and any other slot offers check-out.
                        if(UiPlayer.ins.selectedUSI.siS.slot == 1000){
                            ToggleBtns(false, false, false, false, false, false, true, false) ;
                        }
                        else{
                            ToggleBtns(false, false, false, false, false, false, false, true) ;
                        }
                        break;
                    case UiPlayer.Type.Transaction:
                        // Items the local controllable owns can be sold; anyone else's items can
                        // be bought.
                        if(siS.owner == GameManager.ins.localCtrl) {
                            ToggleBtns(false, true, false, false, false, false, false, false) ;        
                        } else {
                            ToggleBtns(true, false, false, false, false, false, false, false) ;
                        }
                        break;
                    case UiPlayer.Type.RepairAndUpgrade:
                        ToggleBtns(false, false, false, false, true, true, false, false) ;
                        break;
                    case UiPlayer.Type.Craft:
                        ToggleBtns(false, false, true, true, false, false, false, false) ;
                        break;
                    case UiPlayer.Type.Skill:
                        ToggleBtns(false, false, false, false, false, false, false, false) ;
                        break;
                    case UiPlayer.Type.Character:
                            ToggleBtns(false, false, false, false, false, false, false, false) ;        
                            break;
                    case UiPlayer.Type.Learn:
                            ToggleBtns(false, false, true, false, false, true, false, false) ;
                        break;
                    case UiPlayer.Type.Ride:
                            ToggleBtns(false, false, false, false, false, false, false, false) ;
                        break;
                    default:
                        break;
                }
            break;
        }
    }

    /// <summary>
    /// For a Pawn it shows level, name, description and a tally such as "3 kills\n1 death"; a Ride
    /// or other controllable leaves the texts as they were. All buttons are hidden in every case.
    /// </summary>
    public void UpdateUi(Controllable _ctrl) {
        if(_ctrl is Pawn) {
            Pawn pawn_ = (Pawn)_ctrl;
            r.txt_lv.text = "Lv." + pawn_.s.l;
            r.txt_grade.text = string.Empty;
            r.txt_name.text = JLang.ToStr(pawn_.fullName);
            r.txt_description.text = JLang.ToStr(pawn_.description);

            string stat_ = string.Empty;
            stat_ += pawn_.kills + " kills";
            stat_ += "\n" + pawn_.deaths + " death";
            r.txt_stat.text = stat_;
            
            string options_ = string.Empty;
            
            r.txt_option.text = options_;
        }
        else if(_ctrl is Ride) {
            
        }

        ToggleBtns(false, false, false, false, false, false, false, false) ;
    }
    
    /// <summary>
    /// Arguments are buy, sell, use, dump, repair, upgrade, checkIn, checkOut. Price labels are
    /// written only for shown buy or sell buttons and read siS, so showing either needs an item
    /// passed to UpdateUi first.
    /// </summary>
    public void ToggleBtns(bool buy, bool sell, bool use, bool dump, bool repair, bool upgrade, bool checkIn, bool checkOut) {
            print("tgoll btn...");
        r.btn_buy.gameObject.SetActive(buy);
        r.btn_sell.gameObject.SetActive(sell);
        r.btn_use.gameObject.SetActive(use);
        r.btn_dump.gameObject.SetActive(dump);
        r.btn_repair.gameObject.SetActive(repair);
        r.btn_upgrade.gameObject.SetActive(upgrade);
        r.btn_checkIn.gameObject.SetActive(checkIn);
        r.btn_checkOut.gameObject.SetActive(checkOut);

        if(buy) {
            r.txt_buyPrice.text = siS.price.c + "G";
        }
        if(sell) {
            // Sell price is half the current price, so a price of 300 shows "150G".
            r.txt_sellPrice.text = siS.price.c * 0.5f + "G";
        }
        if(checkIn) print("checkin price.....");
    }

    public void OnClick_buy() {
        // Buying passes UiPlayer's slot view keyed 1000 to Transact as the target; selling passes
        // the one keyed 2000.
        UiPlayer.ins.Transact(UiPlayer.ins.uiSlots[1000], usi);
    }

    public void OnClick_sell() {
        UiPlayer.ins.Transact(UiPlayer.ins.uiSlots[2000], usi);
    }

    public void OnClick_checkIn() {
        
    }

    public void OnClick_upgrade() {
        UiPlayer.ins.TryUpgrade();
    }

    public void OnClick_repair() {
        print(siS.p.name);
        float price_ = 100;
        // Repair costs the user a flat 100 gold with no balance check (the owner shows the gold left),
        // then resets Condition current to its max; an item without Condition is neither paid for nor repaired.
        if (StatStatic.Get(siS.statSs, StatType.Condition) == null) return;
        User.ins.csd.gold -= price_;
        ((Controllable)siS.owner).Setgold(User.ins.csd.gold);
        // The Condition stat is looked up again on each side, and its current value c is set to
        // its max m.
        StatStatic.Get(siS.statSs, StatType.Condition).c = StatStatic.Get(siS.statSs, StatType.Condition).m;
        print("2");
        // Redrawn as a RepairAndUpgrade panel so repair and upgrade stay offered.
        UpdateUi(UiPlayer.Type.RepairAndUpgrade, usi);
        // The item's condition bar and the gold shown are redrawn too.
        usi.UpdateUI();
        UiPlayer.ins.UpdateUI();
    }
    
    /// <summary>
    /// The view is taken out of UiPlayer.usis before its GameObject is destroyed, so the list no
    /// longer holds it when UiPlayer.UpdateUI runs.
    /// </summary>
    public void OnClick_dump() {
        ((Controllable)usi.siS.owner).DumpSiS(usi.siS);
        // The dumped thing leaves its slot, and its view leaves the inventory.
        ((Controllable)usi.siS.owner).TryRemoveSiFromSlotByUiPlayer(usi.siS);
        UiPlayer.ins.usis.Remove(usi);
        Destroy(usi.gameObject);
        UiPlayer.ins.UpdateUI();
    }

    /// <summary>
    /// Rounds before the sign test. With two decimals a gap of 2.456 gives " ( + 2.46 )" and -1.5
    /// gives " ( - 1.5 )", while 0.004 rounds to 0 and gives an empty string.
    /// </summary>
    string GetAdditionalValString(float _val, int _decimals) {
        _val = (float)System.Math.Round(_val, _decimals);
        if (_val > 0) {
            return " ( + " + _val + " )";
        } else if (_val < 0) {
            return " ( - " + (-_val) + " )";
        }
        return string.Empty;
    }
}
