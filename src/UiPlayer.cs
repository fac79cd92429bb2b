using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


/// <summary>
/// Screen that shows the player's slots next to another owner's (chest, shop, trader) and moves
/// items between them by drag and drop. Slot keys are used as ranges: below 1000 are the player's
/// equip slots by index, 1000 is the player's unequipped area, 2000 is the other owner's area.
/// </summary>
public class UiPlayer : SerializedMonoBehaviour
{
    #region Instance
    /// <summary>
    /// Set in Awake, so it is null until this component has woken; every static use of ins assumes
    /// one live instance.
    /// </summary>
    public static UiPlayer ins;
    #endregion

    #region Variables
    // {Refrences Sector}
    [System.Serializable]
    public class R
    {
        // root
        public GameObject root;
        public GameObject root_others;
        public GameObject root_craft;
        public GameObject root_equiped;
        public GameObject root_equipedSkills;
        public GameObject root_unequiped;
        public GameObject root_journal;
        public GameObject root_stat;
        public GameObject openBtn;
        public GameObject closeBtn;

        // text
        public Text txt_othersName;
        public Text txt_playersName;
        public Text txt_playerGold;
        public Text txt_othersGold;
        public Text txt_playerInvenWeight;
        public Text txt_playerSkillGold;

        // prefab
        public UiSlotItem p_itemSlot;
        public UiSlotLi p_slotLi;
        public ScrollRect sr_uiSlotLis;
        public Transform root_uiSlotLis;
        public UiSkillLi p_uiSkillLi;
        public ScrollRect sr_uiSkillLis;
        public Transform root_uiSkillLis;
    }

    /// <summary>
    /// Selects which sub-popups SetInvenType shows and how SelectInitUiSlotItem picks the first
    /// selection.
    /// </summary>
    public enum Type
    {
        Invetory,
        Safe,
        Transaction,
        RepairAndUpgrade,
        Craft,
        Upgrade,
        Skill,
        Character,
        Learn,
        Ride,
    }

    /// <summary>
    /// {Why new class here?} <br/>
    /// ref: https://docs.unity3d.com/kr/530/Manual/script-Serialization.html <br/>
    /// Unity은 기본적으로 CS파일 하나당 MonoBehaviour Instance 1개를 Component로 할당할 수 있으므로....
    /// Component로 할당할 MonoBehaviour겸 기본class인 거랑, CS는 물리적으로 하나의 파일만 만들수 있는 단순 구조체 Class와 분리해서
    /// 1개의 CS파일 안에서 Class인스턴스로써 사용할 수 있도록 새로만든 class. 이 뭐같은 단순구조체 class인스턴스를 일반적인
    /// inline 필드나 public으로 선언해도 참조가 null로 끊기는 문제가 발생하므로 raw class<b><br/>
    /// '[System.Serializable] R'이런 식으로 선언 해줘야 완료가 된다.</b>
    /// </summary>
    public R r; // node. 바로 밑에서 설명.
    /// <summary>
    /// UiPlayer가 갖고 있는 여러 UI시스템 중에, 주된 Panel로 플레이어 inventory, safe, 거래창, upgrade/repair 창, 제조창을 모두
    /// 지원하는 UiSlot시스템이다. 이 시스템이 1순위 UISlot System이다.<br/>
    /// 이 시스템을 통해 들어온 창은 자기 자신이 주된 Tab역할을 하기 때문에 UiShortcut이나 PlayerStatPanel 등 다른 UI는 차폐된다.
    /// </summary>
    public Dictionary<int, UiSlot> uiSlots; // main canvas 등이 이 struct의 uiSlot 자료구조를 initialize 해준다.

    public Type type;
    [HideInInspector]
    public ITransactable player;
    [HideInInspector]
    public ITransactable other;
    [HideInInspector]
    public List<UiSlotItem> usis = new List<UiSlotItem>();
    [HideInInspector]
    public UiSlotItem selectedUSI;
    public bool canDragUSI; // 장착 칸이 잠겼을 때, 자기 자신의 inventory자리일 때,
    private List<UiSlotLi> uiSlotLis = new List<UiSlotLi>();
    private List<UiSkillLi> uiSkillLis = new List<UiSkillLi>();

    #endregion
    
    #region Var Condition - bool, null...
    /// <summary>
    /// 다른 USI가 선택되거나 예시창 등이 나타나는 순간 이전에 선택한 놈의 상세설명창을 닫는다. (<see cref="SelectInitUiSlotItem"/>)
    /// </summary>
    private SlotItemS selectedSlotItmeS;
    /// <summary>
    /// 인벤창이 닫힐 때 실행할 작업. 구매가 취소되었습니다 등.
    /// </summary>
    private System.Action actOnToggleOff;
    #endregion

    // Use this for initialization
    protected virtual void Awake()
    {
        // The list-row prefab is hidden here because SetSubpopup_equiped clones it and turns each
        // clone on by itself.
        r.p_slotLi.gameObject.SetActive(false);
        ins = this;
    }

    #region basic Methods
    /// <summary>
    /// 미리 소유권이 정해진 inventory를 나타낸다.<br/>
    /// 공간을 다 차지한 창(인벤토리, safe, 제조 등) 말고.
    /// </summary>
    /// <param name="_player"></param>
    public void Init(ITransactable _player)
    {
        // Must run before ToggleOn, which reads player, and after uiSlots holds key 1000, since
        // SetSubpopup_unequiped indexes it directly.
        this.player = _player;
        
        // player의 슬롯을 만든다.
        SetSubpopup_equiped();
        SetSubpopup_unequiped();
    }

    /// <summary>
    /// ui slot에 맞게 아이템을 나타낸다. drag 됨.
    /// </summary>
    public void ToggleOn(Type _type, ITransactable _other = null, System.Action _actOnToggleOff = null)
    {
        // 일단 Toggle은 항상 설계상 on off timing이 맞다고 가정한다.
        if (App.ins.isShowBannerOnInvenOpen)
        {
            App.ins.ToggleBannerUpperCenter(true);
        }
        // Local input is paused while the screen is open and switched back on in ToggleOff, so the
        // two calls must stay paired.
        if (UiControl.ins) UiControl.ins.isUpdateLocalInput = false;
        this.actOnToggleOff = _actOnToggleOff;
        this.other = _other;
        r.closeBtn.SetActive(true);
        r.root.gameObject.SetActive(true);

        // usi를 만든다.
        JMethod.DestroyAndClear(usis);
        List<SlotItemS> _siSs = player.GetSiSs();
        int _slot = 0;
        // _uiSlotIdx가 slots보다 범위가 넓기 때문에 loop를 slots를 기준으로 해줌.
        for (int i = 0; i < _siSs.Count; i++)
        {
            _slot = _siSs[i].slot;
            // With another owner present, an equipped item whose item allows dragging is drawn in
            // the 1000 area instead of its own slot. Only the view moves; the stored slot number
            // stays. Example: slot 3 becomes 1000.
            if (other != null && _slot < 1000 && _siSs[i].p.canDragUSI)
            {
                _slot = 1000;
            }
            // Items whose slot has no UiSlot view are skipped without error.
            if (uiSlots.ContainsKey(_slot))
            {
                UiSlot _us = uiSlots[_slot];
                SlotItemS _siS = _siSs[i];
                UiSlotItem _usi = Instantiate<UiSlotItem>(r.p_itemSlot);
                _usi.Init(_siS, _us);
                usis.Add(_usi);
            }
        }
        // 상호 거래의 경우 다른 인벤 슬롯도 오픈한다.
        if (other != null)
        {
            List<SlotItemS> _otherSiSs = other.GetSiSs();
            uiSlots[2000].owner = other; // 예: safe에서 select안된 채 열면 null값 이슈 있었어서 여긴도 해줌.
            for (int i = 0; i < _otherSiSs.Count; i++)
            {
                SlotItemS _siS = _otherSiSs[i];
                UiSlotItem _usi = Instantiate<UiSlotItem>(r.p_itemSlot).GetComponent<UiSlotItem>();
                // Every item of the other owner goes into the single 2000 area, whatever its
                // stored slot. ToggleOn with a non-null other therefore needs key 2000 in uiSlots,
                // or the indexer throws.
                _usi.gameObject.AttachTo(uiSlots[2000].uiSlotItemRoot, Vector2.zero);
                _usi.Init(_siS, uiSlots[2000]);
                usis.Add(_usi);
            }
        }

        // Because 체크하는 타입마다 사용자와 상대방의 슬롯이불려와짐
        for (int i = 0; i < usis.Count; i++)
        {
            UiSlotItem usi = usis[i];
            // The lambda takes its own argument, so the handler does not depend on the loop
            // variable.
            usi.del_onClick = usi_ =>
            {
                SelectUiSlotItem(usi_);
            };
        }

        // Runs after all views exist, because SetInvenType shows or hides them and picks the
        // initial selection from usis.
        SetInvenType(_type);
        UpdateUI();
    }
    
    /// <summary>
    /// Undoes ToggleOn in reverse order. The close callback runs before the views are destroyed and
    /// the save is made at the end.
    /// </summary>
    public void ToggleOff(bool isHideTab = false)
    {
        // 일단 Toggle은 항상 설계상 on off timing이 맞다고 가정한다.
        if (App.ins.isShowBannerOnInvenOpen)
        {
            App.ins.ToggleBannerUpperCenter(false);
        }
        if (UiControl.ins) UiControl.ins.isUpdateLocalInput = true;
        // The callback is kept after use and runs again on the next ToggleOff unless a later
        // ToggleOn replaces it.
        if (this.actOnToggleOff != null) this.actOnToggleOff();
        JMethod.DestroyAndClear(usis);
        r.root.gameObject.SetActive(false);
        r.closeBtn.SetActive(false);
        User.ins.SaveAllAndSync(); // 인벤 업무는 나가면 저장칼 마무리한다. 한 번 저장하면 appquit에서 또 저장할 필요 없다.
    }

    /// <summary>
    /// button으로 인벤 창 여는 버튼 활성화
    /// </summary>
    /// <param name="_isOn"></param>
    public void ToggleOpenBtn(bool _isOn)
    {
        r.openBtn.SetActive(_isOn);
    }
    #endregion

    #region Set
    /// <summary>
    /// 인벤의 타입에 따라 양식을 바꿔준다. 각 타입은 orginal 하지만 구조가 상당히 비슷하다.
    /// </summary>
    /// <param name="_type"></param>
    public void SetInvenType(Type _type)
    {
        type = _type;
        // Each case sets which sub-panels are shown through ToggleSubPopup and whether items can
        // be dragged. Skill items and item views are filtered by type, so Invetory and Skill show
        // opposite sets.
        switch (_type)
        {
            case Type.Invetory:
                canDragUSI = true;
                for (int i = 0; i < usis.Count; i++)
                {
                    bool isSkill = usis[i].siS.p is Skill; // skill은 skill 전용 subpopup을 만들어 main tab에서 표시한다.
                    usis[i].gameObject.SetActive(!isSkill);
                }
                for (int i = 0; i < uiSlotLis.Count; i++)
                {
                    // main팝업에 skill 소지 칸은 나타내지 않는다.
                    bool isSkill = uiSlotLis[i].slot.type == Slot.Type.ActiveSkill || uiSlotLis[i].slot.type == Slot.Type.PassiveSkill;
                    uiSlotLis[i].gameObject.SetActive(!isSkill);
                }
                // main팝업으로 돌아갈 때 서브팝업들이 자리 잡혀있던 아래를 향하고 있으므로 스크롤 위쪽 향하게 만드는 코드.
                r.sr_uiSlotLis.verticalNormalizedPosition = 1f;
                // 서브 팝업 다 비활성화 하고 필요한 것만 활성화.
                ToggleSubPopup(false, true, false, false, true, false, false);
                SelectInitUiSlotItem();
                break;
            case Type.Safe:
            case Type.Transaction:
                canDragUSI = true;
                ToggleSubPopup(false, false, true, false, true, false, false);
                SetSubPopup_others();
                SelectInitUiSlotItem();
                break;
            case Type.RepairAndUpgrade:
                canDragUSI = true;
                ToggleSubPopup(false, true, false, false, true, false, false);
                SelectInitUiSlotItem();
                break;
            case Type.Craft:
                canDragUSI = true;
                ToggleSubPopup(true, false, false, false, true, false, false);
                SelectInitUiSlotItem();
                break;
            case Type.Skill:
                canDragUSI = true;
                for (int i = 0; i < usis.Count; i++)
                {
                    bool isSkill = usis[i].siS.p is Skill;
                    usis[i].gameObject.SetActive(isSkill);
                }
                // main팝업으로 돌아갈 때 서브팝업들이 자리 잡혀있던 아래를 향하고 있으므로 스크롤 위쪽 향하게 만드는 코드.
                r.sr_uiSlotLis.verticalNormalizedPosition = 1f;
                ToggleSubPopup(false, false, false, true, true, false, false);
                SelectInitUiSlotItem();
                break;
            case Type.Character:
                canDragUSI = true;
                // Character view shows no item sub-panels, so nothing is selected and the detail
                // panel is filled straight from the player.
                ToggleSubPopup(false, false, false, false, false, true, true);
                // Casts that throw unless the player is a Pawn and a Controllable.
                SetSubPopup_journal((Pawn)player);
                SetSubPopup_stat(((Pawn)player).s.statSs);
                UiSlotItemDetail.ins.UpdateUi((Pawn)player);
                break;
            case Type.Learn:
                canDragUSI = true;
                ToggleSubPopup(false, false, true, false, false, false, false);
                SetSubPopup_others();
                SelectInitUiSlotItem();
                break;
            case Type.Ride:
                // Ride is the only type that turns off dragging.
                canDragUSI = false;
                ToggleSubPopup(false, true, false, false, false, false, true);
                SelectInitUiSlotItem();
                break;
        }
    }

    /// <summary>
    /// UI정보를 갱신.
    /// <para>-player의 정보
    /// <para>-player, other의 info에 필요한 글자를 전체적으로 갱신
    /// </summary>
    public void UpdateUI()
    {
        r.txt_playersName.text = player.GetName();
        r.txt_playerGold.text = player.GetGold();
        r.txt_playerInvenWeight.text = player.GetMass();
    }
    /// <summary>
    /// player의 slot을 새로 만들어서 보여준다
    /// </summary>
    private void SetSubpopup_equiped()
    {
        // 기존 slot을 파괴.
        for (int i = 0; i < uiSlotLis.Count; i++)
        {
            Destroy(uiSlotLis[i].gameObject);
        }
        uiSlotLis.Clear();

        Controllable ctrlPlayer = ((Controllable)player);
        for (int i = 0; i < ctrlPlayer.slots.Count; i++)
        {
            Slot slot = ctrlPlayer.slots[i];
            UiSlotLi uiSlotLi = Instantiate<UiSlotLi>(r.p_slotLi);
            uiSlotLi.gameObject.SetActive(true);
            UiSlot uiSlot = uiSlotLi.uiSlot;
            // Keys 0 to slots.Count-1 are overwritten with the new rows' views. Keys that are not
            // numbered like this, such as 1000 and 2000, are left untouched.
            if (uiSlots.ContainsKey(i))
            {
                uiSlots[i] = uiSlot;
            }
            else
            {
                uiSlots.Add(i, uiSlot);
            }
            uiSlotLi.gameObject.AttachTo(r.root_uiSlotLis, Vector3.zero, Vector3.zero, Vector3.one);
            uiSlotLi.Init(i, slot);
            uiSlotLis.Add(uiSlotLi);

            // slot들에 owner, 자리, bg, inner bg들을 정해줌. (init따로 한 이유 - item slot row들은 매 ui on마다 할당, 제거해주니까...
            // unique한 slot위치들은 한 번만 할당하면되니까.)
            uiSlot.Init(ctrlPlayer, ctrlPlayer.slots[i], uiSlotLi);
        }
    }
    private void SetSubpopup_unequiped()
    {
        // The unequipped area has no Slot and no list row, so both are passed as null.
        uiSlots[1000].Init((Controllable)player, null, null);
    }
    private void SetSubPopup_others()
    {
        r.txt_othersName.text = other.GetName();
        r.txt_othersGold.text = other.GetGold();
    }

    private void SetSubpopup_skill(List<Slot> _slots)
    {
        JMethod.DestroyAndClear(uiSkillLis);
        for (int i = 0; i < _slots.Count; i++)
        {
            UiSkillLi skillLi = Instantiate<UiSkillLi>(r.p_uiSkillLi);
            skillLi.gameObject.AttachTo(r.root_uiSkillLis, Vector3.zero, Vector3.zero, Vector3.one);
            skillLi.Init(_slots[i].si);
            uiSkillLis.Add(skillLi);
        }
    }
    private void SetSubPopup_stat(List<StatS> stats)
    {
        UiStat.ins.SetUiStatListItems((Pawn)player, stats);
    }

    /// <summary>
    /// 캐릭터 인포창의 '여정' 탭이 activate될 때 상태창.
    /// </summary>
    /// <param name="pawn"></param>
    private void SetSubPopup_journal(Pawn pawn)
    {
        // 우선 추후 생각하지 않고 '해금' quest로 나타냄.
        UiQuest.ins.SetUiQuestLis(pawn);
    }

    /// <summary>
    /// Argument order matches the root fields; every root is set each time, so a panel is on only
    /// if its flag is true.
    /// </summary>
    private void ToggleSubPopup(bool _craft, bool _equiped, bool _other, bool _equipedSkills, bool _unequiped, bool _journal, bool _stat)
    {
        r.root_craft.SetActive(_craft);
        r.root_equiped.SetActive(_equiped);
        r.root_others.SetActive(_other);
        r.root_equipedSkills.SetActive(_equipedSkills);
        r.root_unequiped.SetActive(_unequiped);
        r.root_journal.SetActive(_journal);
        r.root_stat.SetActive(_stat);
    }
    #endregion
    
    #region Inventory controll
    /// <summary>
    /// 소지 아이템을 판다.
    /// </summary>
    public void Sell()
    {
        // Only moves the view under the 2000 area; no ownership, gold or weight changes here.
        selectedUSI.rectTr.SetParent(uiSlots[2000].uiSlotItemRoot);
    }

    /// <summary>
    /// 소지 아이템을 사용한다.
    /// </summary>
    public void Use()
    {
        SlotItem _si = selectedUSI.siS.p;
        if (_si is Installable)
        {
            // The item spawns at the player's position plus the pickup offset rotated by the
            // player's facing, so the offset follows the direction the pawn is turned.
            Installable inst = Instantiate((_si as Installable), User.ins.pawn.tr.position + (User.ins.pawn.tr.rotation * User.ins.pawn.pickupPosOffset), User.ins.pawn.tr.rotation);
            inst.InitInstance(User.ins.pawn, selectedUSI.siS);
            inst.Hold();
        }
        else if (_si is Eatable)
        {
            print("eat...");
        }
    }

    /// <summary>
    /// 소지 아이템을 버린다
    /// </summary>
    public void Dump()
    {
        print("dump");
    }
    #endregion

    #region 상세 item 정보
    /// <summary>
    /// The previous selection is kept by data (selectedSlotItmeS), not by view, because views are
    /// rebuilt on every open. A matching new view is searched for first; if none matches, a default
    /// for the type is picked.
    /// </summary>
    private void SelectInitUiSlotItem()
    {
        // 패널이 안 나와있는 셋팅일 때 인벤 열 시 상세정보에 아무거나 나타냄.
        selectedUSI = null;
        if (selectedSlotItmeS != null)
        {
            // 이전에 선택한 놈을 타입에 맞게 설정
            switch (type)
            {
                case Type.Invetory:
                    selectedUSI = usis.Find(x => x.siS == selectedSlotItmeS);
                    break;
                case Type.Skill:
                    selectedUSI = usis.Find(x => x.siS == selectedSlotItmeS && x.siS.p is Skill);
                    break;
                case Type.Transaction:
                    selectedUSI = null;
                    break;
                default:
                    break;
            }
        }
        // 이전에 선택한 놈이 없으면 
        if (selectedUSI == null)
        {
            // 이전에 선택한 놈을 타입에 맞게 기본 값 설정
            switch (type)
            {
                case Type.Invetory:
                    selectedUSI = usis.Find(x => x.siS.p is Thing);
                    break;
                case Type.Skill:
                    selectedUSI = usis.Find(x => x.siS.p is Skill);
                    break;
                case Type.Transaction:
                    if (usis.Count > 0) print("aaaaa " + usis[0].siS.p.name);
                    // Picks the first visible view, so which one it is depends on the order of
                    // usis.
                    selectedUSI = usis.Find(x => x.gameObject.activeInHierarchy); // 농기구, 퀘스트 아이템만 활성화 하는 설정이라서 그것이 1순위
                    break;
                default:
                    break;
            }
        }

        // A null selection reaches SelectUiSlotItem and is ignored there, so the detail panel
        // keeps its old content.
        SelectUiSlotItem(selectedUSI);
    }

    /// <summary>
    /// UISlotItem을 선택했을 때 오른쪽 detail screen 갱신해주고 
    /// </summary>
    public void SelectUiSlotItem(UiSlotItem _usi)
    {
        // Early return keeps selectedSlotItmeS unchanged when nothing matched.
        if(_usi == null)
        {
            // init용 방어 코드.
            return;
        }
        selectedUSI = _usi;
        selectedSlotItmeS = _usi.siS;

        // 기존에 선택되었던 놈은 해제한다
        for (int i = 0; i < usis.Count; i++)
        {
            usis[i].Select(false);
        }

        // 입력된 놈은 선택처리
        selectedUSI.Select(true);

        // info detail screen 갱신.
        UiSlotItemDetail.ins.UpdateUi(type, selectedUSI); // 정보창 갱신.
    }

    #endregion

    #region Events
    public void TryUpgrade()
    {

    }
    #endregion

    #region Util
    bool HasEnoughMoney(float _price)
    {
        // Gold is read from the local controllable, not from player.
        return _price <= ((Pawn)GameManager.ins.localCtrl).s.gold;
    }
    #endregion
    
    public void Transact(UiSlot _recieverUs, UiSlotItem _droppedUsi)
    {
        if (_droppedUsi == null)
        {
            // 자기 스스로 드랍되었다는 의미인데 스스로의 caller가 없다는 의미가 되버림. 그럼 그냥 무시 처리해버림.
            return;
        }

        // 본인 인벤 내에서 carry화살표를 우리가 구현한 방식의 drag&drop으로 위치만 바꾸도록 함.
        if (_droppedUsi.siS.owner == (Actor)_recieverUs.owner)
        {
            // 복제품을 원상복귀 시킨다.
            if(_droppedUsi.duplicatedUsi) {
                ins.usis.Add(_droppedUsi.duplicatedUsi);
                ins.usis.Remove(_droppedUsi);
                Destroy(_droppedUsi.gameObject);
                _droppedUsi.duplicatedUsi = null; // the copy is the shop's now; the drag's end keeps it
            }
            return;
        }

        // 장착 칸이 잠겼거나 해서 내부 자리 교체만 가능한 PlayerStatPanel 등이면 끊는다.
        if (!_droppedUsi.siS.p.canDragUSI)
        {
            return;
        }

        SlotItemS droppedSiS = _droppedUsi.siS;
        // The type check only applies to real slots. The open areas 1000 and 2000 have no Slot,
        // and containers and unlimited shops accept any type.
        if (_recieverUs.slot != null)
        {
            // 우리가 구현한 방식의 carry / equip화살표 모두
            if (_recieverUs.owner is Container)
            {
                /*noop*/
            }
            else if (_recieverUs.owner is ShopInGameUnlimited)
            {
                /*noop*/
            }
            else if (droppedSiS.p.slotType != _recieverUs.slot.type)
            {
                // 옮길 것과 슬롯의 타입이 다르면 불가
                Jui.ins.ShowToast(Jui.Type.Error, JLang.Get("Type not matched", "장착할수없는 타입입니다."), 1.5f, true, true);
                return;
            }
        }
        
        int count = droppedSiS.GetQuantity();
        bool showSlider = false;
        if (count > 1) showSlider = true;
        // equip or 옮기려는 곳이 잠금일 때 기본값 수량 무조건 = 막자리수이므로 수량변경 UI 불필요
        if (_recieverUs.uiSlotIdx < 1000) showSlider = false;

        if (showSlider)
        {
            // popup확인창 메시지
            Jui.ins.ShowPopupSlide(JLang.Get("Set quantity", "수량을 입력하세요."), count, () => // 1. 네 버튼. slider위치 값(send물량 수)로 거래한다.
            {
                // Slider value is truncated to whole units.
                int sendCount = (int)Jui.ins.sliderVal;

                // Transact works out the split, stack and weight result; the code below only
                // carries it out in the UI after the checks.
                TransactionInfo tInfo = TransactOrWeigh(_droppedUsi.uiSlot, _recieverUs, droppedSiS, sendCount);

                // 1.5 : 무게 초우암.
                if (tInfo.isExceedMassCapa)
                {
                    // popup확인창 메시지
                    Jui.ins.ShowToast(Jui.Type.Error, JLang.Get("Weight exceeded.", "무게 초과"), 1.5f, true, true);
                    return;
                }
                
                #region to 상점서 구매
                if (tInfo.to is ShopInGameUnlimited) // 그 칸에 얹어보려는 파트가 상점의 것일 경우 상점에 판매.
                {
                    ShopInGameUnlimited shop = (ShopInGameUnlimited)tInfo.to;
                    // Hidden while the sell prompt is open. No hides only the view, Yes destroys
                    // it.
                    _droppedUsi.gameObject.SetActive(false);
                    Jui.ins.ShowPopupYesNo(JLang.Get("sell?", "팔래?"), () =>
                    {
                        // Sell price = price.c times the shop's buyPriceFactor. Example: 10 times
                        // 0.5 adds 5 gold.
                        User.ins.csd.gold += tInfo.siSToBeMoved.price.c * shop.buyPriceFactor;
                        tInfo.from.Setgold(User.ins.csd.gold);

                        ins.usis.Remove(_droppedUsi); // 나갔으니 잊자.
                        // Selection moves to another view of the same item if one is left. With
                        // none, the null is ignored.
                        ins.SelectUiSlotItem(ins.usis.Find(x=>x.siS.p == _droppedUsi.siS.p));  // 잊자.
                        GameObject.Destroy(_droppedUsi.gameObject); // 끔.

                        tInfo = _droppedUsi.uiSlot.owner.Transact(_recieverUs.owner, droppedSiS, sendCount); // the sale, made on Yes
                        TransactSlide(tInfo, _recieverUs, _droppedUsi, droppedSiS, true);
                    }, () =>
                    {
                        _droppedUsi.gameObject.SetActive(true);
                        _droppedUsi.GetComponent<Image>().raycastTarget = true;
                        _droppedUsi.MoveBackToStartPosition();
                    });
                }
                else if (tInfo.from is ShopInGameUnlimited)
                {
                    SlotItemS siS_ = null;
                    // The stacked item takes precedence over the moved one for the price check.
                    if (tInfo.siSToBeMoved != null) siS_ = tInfo.siSToBeMoved;
                    if (tInfo.siSToBeStacked != null) siS_ = tInfo.siSToBeStacked;

                    if (User.ins.csd.gold >= siS_.price.c)
                    {
                        if (_droppedUsi.duplicatedUsi != null) // 범위가 넓어 복사해버릴 경우의 원본.
                        {
                            _droppedUsi.gameObject.SetActive(false);
                        }
                        
                        Jui.ins.ShowPopupYesNo(JLang.Get("buy?", "살래?"), () =>
                        {
                            User.ins.csd.gold -= siS_.price.c;
                            tInfo.to.Setgold(User.ins.csd.gold);

                            _droppedUsi.gameObject.SetActive(true);
                            _droppedUsi.GetComponent<Image>().raycastTarget = true;
                            _droppedUsi.Select(false); // 원본으로부터 동떨어졌으니 잠시 UI상세칸에서 잊자.
                            // Buying copies the shop's view. The copy goes to the player and the
                            // source stays in the shop, which is why Destroy is skipped below.
                            if (_droppedUsi.duplicatedUsi == null) _droppedUsi.duplicatedUsi = _droppedUsi.Duplcicate();
                            ins.usis.Add(_droppedUsi.duplicatedUsi);
                            UiSlotItemDetail.ins.UpdateUi(Type.Transaction, _droppedUsi.duplicatedUsi);
                            _droppedUsi.duplicatedUsi.Select(true); // 복제품이 상세정보창에 나타남.
                            // Cleared so the next drag of the same source makes a fresh copy.
                            _droppedUsi.duplicatedUsi = null;
                            
                            tInfo = _droppedUsi.uiSlot.owner.Transact(_recieverUs.owner, droppedSiS, sendCount); // the purchase, made on Yes
                            TransactSlide(tInfo, _recieverUs, _droppedUsi, droppedSiS, false); // 원본usi의 data는 여전히 shop에 남아 있으나 복제품과 교대했으니 Destroy를 않는 setting
                        }, () =>
                        {
                            if (_droppedUsi.duplicatedUsi)
                            {
                                Destroy(_droppedUsi.gameObject);
                            }
                        });
                    }
                    else
                    {
                        // popup확인창 메시지
                        Jui.ins.ShowToast(Jui.Type.Error, JLang.Get("Not enough gold", "골드가 부족합니다."), 1.5f, true, true);
                        // On low gold only the copy made at drag start is destroyed; the dragged
                        // view stays the shop's, and the shop data is unchanged.
                        if (_droppedUsi.duplicatedUsi) Destroy(_droppedUsi.duplicatedUsi.gameObject);
                    }
                }
                #endregion
                else
                {
                    TransactSlide(tInfo, _recieverUs, _droppedUsi, droppedSiS, true);
                }

            }, () =>
            {
                // noop
                return;
            });
        }
        else
        {
            // Taken before Transact, which may change the owner. TransactNoSlide needs the old
            // owner to clear its equip slot.
            Actor ownerBeforTransact = droppedSiS.owner; // 소유권 교체 이전 저장 - TransactNoSlide
            TransactionInfo tInfo = TransactOrWeigh(_droppedUsi.uiSlot, _recieverUs, droppedSiS, droppedSiS.GetQuantity());

            // 1.5 : 무게 초우암.
            if (tInfo.isExceedMassCapa)
            {
                // popup확인창 메시지
                Jui.ins.ShowToast(Jui.Type.Error, JLang.Get("Weight exceeded.", "무게 초과"), 1.5f, true, true);
                if (_droppedUsi.duplicatedUsi)
                {
                    // 새로 복제한 아이템은 없어진다.
                    Destroy(_droppedUsi.duplicatedUsi.gameObject);
                }
                return;
            }

            #region to 상점서 구매
            if (tInfo.to is ShopInGameUnlimited) // 그 칸에 얹어보려는 파트가 상점의 것일 경우 상점에 판매.
            {
                ShopInGameUnlimited shop = (ShopInGameUnlimited)tInfo.to;
                _droppedUsi.gameObject.SetActive(false);
                Jui.ins.ShowPopupYesNo(JLang.Get("sell?", "팔래?"), () =>
                {
                    User.ins.csd.gold += tInfo.siSToBeMoved.price.c * shop.buyPriceFactor;
                    tInfo.from.Setgold(User.ins.csd.gold);

                    ins.usis.Remove(_droppedUsi); // 나갔으니 잊자.
                    ins.SelectUiSlotItem(ins.usis.Find(x => x.siS.p == _droppedUsi.siS.p)); // 잊자.
                    GameObject.Destroy(_droppedUsi.gameObject); // 끔

                    tInfo = _droppedUsi.uiSlot.owner.Transact(_recieverUs.owner, droppedSiS, droppedSiS.GetQuantity()); // the sale, made on Yes
                    TransactNoSlide(tInfo, _recieverUs, _droppedUsi, droppedSiS, ownerBeforTransact);
                }, () =>
                {
                    _droppedUsi.gameObject.SetActive(true);
                    _droppedUsi.GetComponent<Image>().raycastTarget = true;
                    _droppedUsi.MoveBackToStartPosition();
                });
            }
            else if (tInfo.from is ShopInGameUnlimited) // 그 칸에 얹어보려는 파트가 상점의 것일 경우 상점에서 구매.
            {
                if (User.ins.csd.gold >= tInfo.siSToBeMoved.price.c)
                {
                    if (_droppedUsi.duplicatedUsi != null) // 범위가 넓어 복사해버릴 경우의 원본.
                    {
                        _droppedUsi.gameObject.SetActive(false);
                    }
                    Jui.ins.ShowPopupYesNo(JLang.Get("buy?", "살래?"), () =>
                    {
                        User.ins.csd.gold -= tInfo.siSToBeMoved.price.c;
                        tInfo.to.Setgold(User.ins.csd.gold);

                        _droppedUsi.gameObject.SetActive(true);
                        _droppedUsi.GetComponent<Image>().raycastTarget = true;
                        _droppedUsi.Select(false); // 원본으로부터 동떨어졌으니 잠시 UI상세칸에서 잊자.
                        if (_droppedUsi.duplicatedUsi == null) _droppedUsi.duplicatedUsi = _droppedUsi.Duplcicate();
                        ins.usis.Add(_droppedUsi.duplicatedUsi); // 복사원본이 새 object로서 아직 없었으니 생성
                        UiSlotItemDetail.ins.UpdateUi(Type.Transaction, _droppedUsi.duplicatedUsi);
                        _droppedUsi.duplicatedUsi.Select(true); // 복제품이 상세정보창에 나타남.
                        _droppedUsi.duplicatedUsi = null;

                        tInfo = _droppedUsi.uiSlot.owner.Transact(_recieverUs.owner, droppedSiS, droppedSiS.GetQuantity()); // the purchase, made on Yes
                        TransactNoSlide(tInfo, _recieverUs, _droppedUsi, droppedSiS, ownerBeforTransact);
                    }, () => // = CANCEL버튼.
                    {
                        if (_droppedUsi.duplicatedUsi)
                        {
                            // The copy stays the shop's listed view in place of the dragged one.
                            ins.usis.Add(_droppedUsi.duplicatedUsi);
                            ins.usis.Remove(_droppedUsi);
                            Destroy(_droppedUsi.gameObject);
                        }
                    });
                }
                else
                {
                    // popup확인창 메시지
                    Jui.ins.ShowToast(Jui.Type.Error, JLang.Get("Not enough gold", "골드가 부족합니다."), 1.5f, true, true);
                    if (_droppedUsi.duplicatedUsi) Destroy(_droppedUsi.duplicatedUsi.gameObject);
                }
            }
            #endregion
            else
            {
                TransactNoSlide(tInfo, _recieverUs, _droppedUsi, droppedSiS, ownerBeforTransact);
            }
        }
    }

    // A trade with the shop is only weighed here, as a move of the dragged item; its Yes makes it.
    TransactionInfo TransactOrWeigh(UiSlot _from, UiSlot _to, SlotItemS _siS, int _quantity)
    {
        if (!(_from.owner is ShopInGameUnlimited) && !(_to.owner is ShopInGameUnlimited))
        {
            return _from.owner.Transact(_to.owner, _siS, _quantity);
        }
        return new TransactionInfo { from = _from.owner, to = _to.owner, siSToBeMoved = _siS, isExceedMassCapa = !_to.owner.CheckMass(_siS.GetMass() * _quantity) };
    }

    private void TransactSlide(TransactionInfo tInfo, UiSlot _receiverUs, UiSlotItem _droppedUsi, SlotItemS droppedSiS, bool _makeRemaindUsi)
    {
        // A whole stack traded away leaves its equip slot, as a single thing does in TransactNoSlide.
        if (tInfo.isTransactAll && tInfo.from is Controllable && ((Controllable)tInfo.from).TryRemoveSiFromSlotByUiPlayer(droppedSiS))
        {
            droppedSiS.slot = _receiverUs.uiSlotIdx;
        }
        // What moves, whole or split off, takes the receiving area's slot, not the equip slot it left.
        if (tInfo.siSToBeMoved != null) tInfo.siSToBeMoved.slot = _receiverUs.uiSlotIdx;
        // Compare siS
        if (tInfo.siSToBeStacked == null)
        {
            // Three outcomes. Moved whole: the dropped view takes the moved data. Split: a new
            // view is made for the moved part. Stacked: the existing stack view is refreshed.
            if (tInfo.siSToBeRemained == null)
            {
                // 건너갈 놈 그대로 init
                _droppedUsi.Init(tInfo.siSToBeMoved, _receiverUs);
            }
            else
            {
                UiSlotItem usi = _droppedUsi.Duplcicate();
                usi.Init(tInfo.siSToBeMoved, _receiverUs);
                
                print("이 아래...부분이 처리되어야ㅏㅎㄴ다. init에서");
                usi.siS.owner = (Actor)_receiverUs.owner;
                ins.usis.Add(usi);
                if (!_makeRemaindUsi) { ins.usis.Remove(_droppedUsi); Destroy(_droppedUsi.gameObject); }
            }
        }
        else
        {
            // A stack the shop got by a sale has no view (a sold view is forgotten).
            UiSlotItem usi = usis.Find(x => x.siS == tInfo.siSToBeStacked);
            if (usi) usi.UpdateUI();
            if (tInfo.isTransactAll || !_makeRemaindUsi) { ins.usis.Remove(_droppedUsi); Destroy(_droppedUsi.gameObject); }
        }

        // After a split, the dropped view stays in its own slot with the remaining amount,
        // centered in that slot's item root.
        if (tInfo.siSToBeRemained != null)
        {
            _droppedUsi.rectTr.SetParent(_receiverUs.uiSlotItemRoot);
            _droppedUsi.rectTr.anchoredPosition = Vector2.zero;
            _droppedUsi.rectTr.anchorMax = new Vector2(0.5f, 0.5f);
            _droppedUsi.rectTr.anchorMin = new Vector2(0.5f, 0.5f); // 위치 보정.
            _droppedUsi.Init(tInfo.siSToBeRemained, _droppedUsi.uiSlot);
        }

        if (_receiverUs.owner is Controllable)
        {
            Controllable ctrl = (Controllable)_receiverUs.owner;
            int idx = _receiverUs.uiSlotIdx;
            // A drop onto the 1000 area also auto-equips into the first empty slot of matching
            // type. If none is free, it stays unequipped.
            if (idx == 1000)
            {
                // 1000번 unequip칸에 드롭했을 경우 비어 있는 같은 타입의 slot을 자동으로 찾아낸다.
                Slot slot = ctrl.slots.Find(x => x.type == droppedSiS.p.slotType && x.si == null);
                if (slot != null)
                {
                    // After a split the part that arrived is equipped, not the part left behind.
                    droppedSiS = tInfo.siSToBeMoved ?? droppedSiS;
                    idx = ctrl.slots.IndexOf(slot);
                    droppedSiS.slot = idx;
                    ctrl.slots[droppedSiS.slot].SetSlotItemInThisSlot(ctrl, droppedSiS, null);
                    UiShortCutManager.ins.UpdateShortcut(droppedSiS.slot);
                }
            }
        }
        ins.UpdateUI();
    }

    /// <summary>
    /// 섞이는 개념이 아닌 유니크한 자리 교체
    /// 받아들이는 그릇에 fit한 수량으로 usi의 si를 갱신하여 보내준다.
    /// </summary>
    private void TransactNoSlide(TransactionInfo tInfo, UiSlot _us, UiSlotItem droppedUsi, SlotItemS droppedSiS, Actor ownerBeforTransact)
    {
        // A stacking thing joins the stack already there, and its view, as in a slide.
        if (tInfo.siSToBeStacked != null)
        {
            TransactSlide(tInfo, _us, droppedUsi, droppedSiS, false);
            return;
        }

        // pickupSiS와 pickupSi의 주인 연결 갱신
        droppedSiS.owner = (Actor)tInfo.to;
        
        // transact한 owner가 player이면 장착 연동처리도 같이함.
        if (_us.owner is Controllable)
        {
            Controllable ctrl = ((Controllable)_us.owner);

            int idx = _us.uiSlotIdx;
            if (idx == 1000)
            {
                // 1000번 unequip칸에 드롭했을 경우 비어 있는 같은 타입의 slot을 자동으로 찾아낸다.
                Slot slot = ctrl.slots.Find(x => x.type == droppedSiS.p.slotType && x.si == null);
                if (slot != null)
                {
                    idx = ctrl.slots.IndexOf(slot);
                }
            }
            if (idx < 1000)
            {
                // From one equip slot to another: the old slot gets the target slot's item and its
                // shortcut is refreshed. An item held by the target shortcut then goes to the new
                // index.
                if(droppedSiS.slot < 1000) // 입구 겸 출구
                {
                    // slide를 처리한다.
                    List<UiSlotItem> _usis = usis.FindAll(x => x != droppedUsi && x.siS.owner == ctrl && x.siS.slot == idx);
                    if (_usis.Count > 0)
                    {
                        // The view of the target slot's item is moved to the dropped view's old slot.
                        _usis[0].MoveTo(droppedUsi.uiSlot);
                    }

                    SlotItem prevShortcutSi = UiShortCutManager.ins.shortCutBtns[droppedSiS.slot].si;
                    // 기존 단축키 에 있던 놈을 밀대, 시킨대로 도착할 곳으로 보낸 놈 위치에 원본을 보낸 놈의 원본 단축키 위치
                    ctrl.slots[droppedSiS.slot].si = _us.slot.si;
                    // ui의 shortCutBtn
                    UiShortCutManager.ins.shortCutBtns[droppedSiS.slot].si = _us.slot.si;
                    // 갱신.
                    UiShortCutManager.ins.UpdateShortcut(droppedSiS.slot);

                    // Must come after the old slot is cleared; the steps below use the new index.
                    droppedSiS.slot = idx; // 핵심 인덱스 변경

                    if (prevShortcutSi)
                    {
                        ctrl.slots[droppedSiS.slot].si = prevShortcutSi;
                        UiShortCutManager.ins.shortCutBtns[droppedSiS.slot].si = prevShortcutSi;
                        UiShortCutManager.ins.UpdateShortcut(droppedSiS.slot);
                    }
                }
                else
                {
                    // 입구만
                    droppedSiS.slot = idx;
                    ctrl.slots[droppedSiS.slot].SetSlotItemInThisSlot(ctrl, droppedSiS, null);
                    UiShortCutManager.ins.UpdateShortcut(droppedSiS.slot);
                }
            }
            else
            {
                // 출구 온니
                ctrl.TryRemoveSiFromSlotByUiPlayer(droppedSiS);
                droppedSiS.slot = idx;
            }
        }
        else
        {
            // When a non-player receives the item, the previous owner must be a Controllable or
            // the cast throws.
            Controllable prevOwner = (Controllable)ownerBeforTransact;
            prevOwner.TryRemoveSiFromSlotByUiPlayer(droppedSiS);
            droppedSiS.slot = _us.uiSlotIdx;
        }

        // 창 갱신.
        droppedUsi.uiSlot = _us;
        droppedUsi.rectTr.SetParent(_us.uiSlotItemRoot);
        droppedUsi.rectTr.anchoredPosition = Vector2.zero;
        droppedUsi.rectTr.anchorMax = new Vector2(0.5f, 0.5f);
        droppedUsi.rectTr.anchorMin = new Vector2(0.5f, 0.5f); // 위치 보정.
        // ----
        droppedUsi.UpdateUI();
        ins.UpdateUI();
        if (droppedUsi.uiSlotLi) droppedUsi.uiSlotLi.UpdateUi(); // UiSlotItem이 그중 equip을 설명할 때
        // Both the old and new list rows are refreshed so neither shows stale equipment.
        droppedUsi.uiSlotLi = _us.uiSlotLi; // UiSlotItem이 그중 equip을 설명할 때
        if (droppedUsi.uiSlotLi) droppedUsi.uiSlotLi.UpdateUi(); // UiSlotItem이 그중 equip을 설명할 때
    }
}
