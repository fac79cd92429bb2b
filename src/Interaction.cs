/*
 * Interaction variants an Interactable runs: Interactable.OnInteract shows GetName in its
 * selection popup and calls Start after the progress bar. The base Start records the Interactable.
 * Subclasses then open dialogs or UI, give items, board a ride, hold the object, send an OnAction
 * message upwards, or flip stored on/off state on objects, components or events. Only Action also
 * stores the controllable in ctrl.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public abstract class Interaction
{
    /// <summary>
    /// Seconds the progress bar runs before Start.
    /// </summary>
    public float requiredTime;
    /// <summary>
    /// Seconds the Interactable stays off layer 20 when this is its only interaction.
    /// </summary>
    public float interctionT;
    /// <summary>
    /// Optional localized title that replaces the default name in the variants that check it.
    /// </summary>
    public JLang.Data overridedTitle;

    [HideInInspector] public Interactable interactable;
    [HideInInspector] public Controllable ctrl;

    public virtual void Start(Interactable _interactable, Controllable _ctrl)
    {
        interactable = _interactable;

    }

    public virtual string GetName()
    {
        return string.Empty;
    }

    public class Investigate : Interaction
    {
        public Investigate() { }
        public override string GetName()
        {
            // Investigate adds only a name; starting it just records the Interactable.
            if (overridedTitle != null)
            {
                return JLang.ToStr(overridedTitle);
            }
            else
            {
                return JLang.Get("Investigate", "조사하기");
            }
        }
    }
    public class Talk : Interaction
    {
        public Talk() { }
        public List<JLang.LongData> dials;
        public System.Action actOnCoplete;

        public override void Start(Interactable _interactable, Controllable _ctrl)
        {
            base.Start(_interactable, _ctrl);
            Debug.Log("aaaaa?????" + interactable.name + "/" + dials.Count);
            // The dialog coroutine runs on the Interactable and calls actOnCoplete when it
            // finishes.
            interactable.StartCoroutine(Jui.ins.IEnum_showDialog(dials, actOnCoplete));
        }
        public override string GetName()
        {
            if (overridedTitle != null)
            {
                return JLang.ToStr(overridedTitle);
            }
            else
            {
                return JLang.Get("Talk", "대화하기");
            }
        }
    }
    public class TalkRandom : Interaction
    {
        public List<JLang.LongData> dials;
        public TalkRandom() { }

        public override void Start(Interactable _interactable, Controllable _ctrl)
        {
            base.Start(_interactable, _ctrl);
            List<JLang.LongData> _dials = new List<JLang.LongData>();
            // The int overload of Random.Range excludes the maximum, so any index from 0 to Count
            // - 1 can be picked; one line is shown.
            int rand = Random.Range(0, dials.Count);
            _dials.Add(dials[rand]);
            interactable.StartCoroutine(Jui.ins.IEnum_showDialog(_dials));
        }
        public override string GetName()
        {
            return JLang.Get("Talk", "대화하기");
        }
    }
    public class Transaction : Interaction
    {
        public UiPlayer.Type type;

        public Transaction() { }

        public override void Start(Interactable _interactable, Controllable _ctrl)
        {
            base.Start(_interactable, _ctrl);
            // Opens the UI panel of the configured type.
            UiPlayer.ins.ToggleOn(type);
        }

        public override string GetName()
        {
            return JLang.Get("Transaction", "거래하기");
        }
    }
    public class Quest : Interaction
    {
        public global::Quest quest;
        public int stepIdx;
        public int stepElementIdx;
        public bool isIng;
        [HideInInspector] public UiMark uiMark;

        public Quest(global::Quest _quest, int _stepIdx, int _stepElementIdx, bool _isIng, UiMark _uiMark)
        {
            quest = _quest;
            stepIdx = _stepIdx;
            stepElementIdx = _stepElementIdx;
            isIng = _isIng;
            uiMark = _uiMark;
        }

        public override void Start(Interactable _interactable, Controllable _ctrl)
        {
            base.Start(_interactable, _ctrl);
            // Casts the controllable to Pawn. A quest in progress plays its ongoing dialog;
            // otherwise the intro dialog ends in the receive popup.
            Pawn pawn = ((Pawn)_ctrl);

            if (isIng)
            {
                _interactable.StartCoroutine(Jui.ins.IEnum_showDialog(quest.info.dials_onIng));
            }
            else
            {
                _interactable.StartCoroutine(Jui.ins.IEnum_showDialog(quest.info.dials, () =>
                {
                    UiQuest.ins.ShowQuestPopup(UiQuest.QuestPopupMode.Receive, this, pawn, quest);
                }));
            }
        }

        public override string GetName()
        {
            // Builds both language titles from the quest's title.
            return JLang.Get("Quest (" + quest.info.title.en + ")", "퀘스트 (" + quest.info.title.ko + ")");
        }
    }
    public class Take : Interaction
    {
        [SerializeField] Thing thing;
        public List<SlotItemS> thingSs;

        public Take() { }

        public override void Start(Interactable _interactable, Controllable _ctrl)
        {
            base.Start(_interactable, _ctrl);

            // The record comes from Duplicate on the world object's data and gets its prefab, the
            // taker as owner, and slot 1000.
            SlotItemS thingS = thing.s.Duplicate();
            thingS.p = Resources.Load<SlotItem>(thingS.path);
            thingS.owner = _ctrl;
            thingS.slot = 1000;
            // Only an accepted item destroys the world object; a refused one leaves it in place.
            if (_ctrl.AddSiS(thingS))
            {
                // a thing taken is gathered (a quest's gather step counts it on the entry now holding it)
                QuestManager.ins.OnThingGathered(_ctrl.GetSiSs().Find(x => x.path == thingS.path && x.l == thingS.l), thingS.GetQuantity(), _ctrl);
                GameObject.Destroy(thing.gameObject);
            }
            else
            {
                Debug.Log("취득 실패...");
            }
        }

        public override string GetName()
        {
            string title = string.Empty;
            if (overridedTitle != null)
            {
                title = JLang.ToStr(overridedTitle);
            }

            // Falls back to the default title when no override is set or when it resolves to null
            // or empty.
            if (title == null || title == string.Empty)
            {
                title = JLang.Get("Take", "인벤토리에 담기");
            }

            return title;
        }
    }
    public class Board : Interaction
    {
        [SerializeField] Ride ride;
        public override void Start(Interactable _interactable, Controllable _ctrl)
        {
            // Board skips base.Start, so interactable is not recorded; only the local controllable
            // sends the boarding RPC, carrying the ride's view ID to all clients.
            _interactable.Toggle(false);
            if (_ctrl.isLocal)
            {
                _ctrl.pView.RPC("Rpc_rideIn", PhotonTargets.All, ride.pView.viewID);
            }
        }
    }
    public class Hold : Interaction
    {
        public float offsetFromCam = 3;
        public Hold() { }
        public override void Start(Interactable _interactable, Controllable _ctrl)
        {
            base.Start(_interactable, _ctrl);
            // The controllable takes over holding and receives the Interactable and this
            // interaction with its offsetFromCam.
            _ctrl.Hold(_interactable, this);
        }
    }
    public class Action : Interaction
    {
        public Action() { }


        public override void Start(Interactable _interactable, Controllable _ctrl)
        {
            // Both fields are set before the message so that a receiver such as Container.OnAction
            // can read ctrl.
            interactable = _interactable;
            ctrl = _ctrl;
            // SendMessageUpwards reaches OnAction on this object and its parents;
            // DontRequireReceiver keeps it silent when none exists.
            _interactable.SendMessageUpwards("OnAction", this, SendMessageOptions.DontRequireReceiver);
        }

        public override string GetName()
        {
            if (overridedTitle != null)
            {
                return JLang.ToStr(overridedTitle);
            }
            else
            {
                return JLang.Get("Action", "액션");
            }
        }
    }
    public class ToggleGameobjects : Interaction
    {
        public GameObject[] gos;
        public bool isOn;
        public ToggleGameobjects() { }

        public override void Start(Interactable _interactable, Controllable _ctrl)
        {
            base.Start(_interactable, _ctrl);
            // isOn flips before it is applied, so starting from false the first use activates all
            // objects and the next deactivates them.
            isOn = !isOn;
            for (int i = 0; i < gos.Length; i++)
            {
                gos[i].SetActive(isOn);
            }
        }
    }
    public class ToggleMonobehaviors : Interaction
    {
        public MonoBehaviour[] mbs;
        public bool isOn;
        public ToggleMonobehaviors() { }

        public override void Start(Interactable _interactable, Controllable _ctrl)
        {
            base.Start(_interactable, _ctrl);
            // Same flip rule, applied to enabling components.
            isOn = !isOn;
            for (int i = 0; i < mbs.Length; i++)
            {
                mbs[i].enabled = isOn;
            }
        }
    }
    public class ToggleUnityEvent : Interaction
    {
        public bool isOn;
        public UnityEvent<Interactable> e_onOn;
        public UnityEvent<Interactable> e_onOff;

        public ToggleUnityEvent() { }
        public override void Start(Interactable _interactable, Controllable _ctrl)
        {
            // Skips base.Start; flips isOn, then fires e_onOn or e_onOff with the Interactable.
            isOn = !isOn;
            if (isOn)
            {
                e_onOn.Invoke(_interactable);
            }
            else
            {
                e_onOff.Invoke(_interactable);
            }
        }
    }
    public class Serise : Interaction
    {
        public Interaction[] itrs;
        public Serise() { }

        public override void Start(Interactable _interactable, Controllable _ctrl)
        {
            // Records the Interactable and writes a log line.
            base.Start(_interactable, _ctrl);
            Debug.Log("스팀끄기..");

        }
    }
}
