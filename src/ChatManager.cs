/*
 * Shows a short chat log in a UI Text, colored per chat type, and fades it out after each new
 * message. Local messages go through the AddMsg overloads, each narrowing to the plain version
 * that appends a row and rebuilds the text. Network messages are sent as Photon RPCs through
 * GameManager's view. OnEditStart and OnEndEdit track the input field state, and OnEndEdit sends
 * typed text to everyone.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class ChatStyle {
    public Color nameColor;
    public Color msgColor;
}

public class ChatManager : SerializedMonoBehaviour {
    [SerializeField] private Text txt_chat;
    [SerializeField] private CanvasGroup cg_txtChat;
    [SerializeField] private int rowCnt = 5;
    /// <summary>
    /// Indexed directly by ChatType in AddMsg, so a type with no entry throws KeyNotFoundException.
    /// </summary>
    [SerializeField] private Dictionary<ChatType, ChatStyle> styles;
    private Transform tr;

    /// <summary>
    /// Rows with formatting already applied, oldest first; the displayed text is rebuilt from this
    /// list on every add.
    /// </summary>
    private List<string> msgs;

    [HideInInspector] public bool isOnEdit;
    /// <summary>
    /// Set in Awake with no guard, so the last instance to wake replaces any earlier one.
    /// </summary>
    public static ChatManager ins;
    private void Awake() {
        ins = this;
        tr = transform;

        // Without an assigned field, it falls back to a child named txt_chat, which must exist
        // with a Text component.
        if(txt_chat == null) {
            txt_chat = tr.Find("txt_chat").GetComponent<Text>();
        }

        txt_chat.text = string.Empty;
        msgs = new List<string>();
    }

    public void AddMsg(string _name, string _msg, ChatType _chatType) {
        var style = styles[_chatType];

        switch(_chatType) {
            case ChatType.Whisper :
            case ChatType.Nearby :
            case ChatType.Room :
                AddMsg(_name, (Color32)style.nameColor, _msg, (Color32)style.msgColor);
                break;

            default :
                AddMsg(_name, (Color32)style.nameColor, _msg, (Color32)style.msgColor);
                break;
        }
    }

    public void AddMsg(string _name, Color32 nameColor, string _msg, Color32 msgColor) {
        cg_txtChat.gameObject.SetActive(true);
        cg_txtChat.alpha = 1;
        // Wraps name and message in Unity rich-text color tags, so each part renders in its own
        // style color.
        _name = "<color=#" + nameColor.ToHex() + "ff>" + _name + "</color>";
        _msg = "<color=#" + msgColor.ToHex() + "ff>" + _msg + "</color>";
        AddMsg(_name, _msg);

        // Cancelling first restarts the fade on every message: full alpha, a 2 s delay, a 0.5 s
        // fade to 0, then deactivation.
        LeanTween.cancel(gameObject);
        LeanTween.value(gameObject,
                (t) => { cg_txtChat.alpha = t; },
                1,
                0,
                0.5f
            )
            .setDelay(2.0f)
            .setOnComplete(() => {
                cg_txtChat.gameObject.SetActive(false);
            });
    }

    public void AddMsg(string name, string _msg) {
        var newRow = name + " : " + _msg;
        msgs.Add(newRow);

        // The check runs after adding, so with rowCnt 5 the fifth row drops the oldest and at most
        // 4 rows remain.
        if(msgs.Count >= rowCnt) {
            msgs.RemoveAt(0);
        }

        txt_chat.text = string.Empty;

        // Rows are joined with newlines, with none before the first row or after the last.
        for(int i = 0; i < msgs.Count; i++) {
            if(i == 0) {
                txt_chat.text += msgs[i];
            } else {
                txt_chat.text += ("\n" + msgs[i]);
            }
        }
    }

    /// <summary>
    /// A null target broadcasts to all players, including the sender, and a given player receives
    /// it alone; ChatType travels as an int.
    /// </summary>
    public void AddNetMsg(string _name, string _msg, ChatType _chatType, PhotonPlayer _to = null) {
        if(_to == null) {
            GameManager.ins.pView.RPC("Rpc_addNetMsg", PhotonTargets.All, _name, _msg, (int)_chatType);
        } else {
            GameManager.ins.pView.RPC("Rpc_addNetMsg", _to, _name, _msg, (int)_chatType);
        }
    }

    public void OnEditStart() {
        isOnEdit = true;
    }

    public void OnEndEdit(string _msg) {
        isOnEdit = false;

        // Typed chat, unless empty, is sent as chat type 3 to all players, using the local user's
        // nick as the name.
        if(_msg != string.Empty) {
            GameManager.ins.pView.RPC("Rpc_addNetMsg", PhotonTargets.All, User.ins.csd.nick, _msg, (int)ChatType.Room);
        }
    }
}
