/*
 * Extension helpers read and write ActorData lists and SlotItemS fields such as button index,
 * quantity and mass. Actor is the base component: Awake caches its transform, Rigidbody and
 * PhotonView, and Instantiate spawns copies of the prefab. Instantiate decides by whether a
 * PhotonView is present. Without one it clones locally; with one it asks Photon to create a room
 * scene object from the prefab named by path.
 */
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;

public static class ActorStatic
{
    /// <summary>
    /// Entries match on type only. A matching entry gets only its v set to _val. Otherwise a clone
    /// of _data is appended, so the list never holds the caller's own object.
    /// </summary>
    public static void Set(this List<ActorData> _datas, ActorData _data, float _val)
    {
		if (_datas == null)
		{
			_datas = new List<ActorData>();
		}

		if (_datas.Exists(x => x.type == _data.type))
		{
			_datas.Get(_data.type).v = _val;
		}
		else
		{
			_datas.Add((ActorData)_data.Clone());
		}
    }

    /// <summary>
    /// Returns the first entry of that type, or null when the list is null or has no such entry;
    /// Set calls it only after Exists has found a match.
    /// </summary>
    public static ActorData Get(this List<ActorData> _datas, ActorData.Type _type)
    {
        if(_datas != null)
        {
            return _datas.Find(x => x.type == _type);
        }
        else
        {
            return null;
        }
    }

    public static void SetBtnIdx(this SlotItemS _siS, int _btnIdx)
    {
        _siS.btn = _btnIdx;
    }

    public static void SetQuantity(this SlotItemS _slotItemS, int _quantity)
    {
        _slotItemS.q = _quantity;
    }

    public static int GetBtnIdx(this SlotItemS _slotItemS)
    {
        return _slotItemS.btn;
    }

    /// <summary>
    /// Mass is the current value c of the first Mass stat; a null stat list and a list without Mass
    /// both give 0.
    /// </summary>
    public static float GetMass(this SlotItemS _slotItemS)
    {
        if(_slotItemS.statSs != null)
        {
            var _statS = _slotItemS.statSs.Find(x => x.t == StatType.Mass);

            if(_statS != null)
            {
                return _statS.c;
            }
            else
            {
                return 0f;
            }
        }
        else
        {
            return 0f;
        }
    }

    public static int GetQuantity(this SlotItemS _slotItemS)
    {
        return _slotItemS.q;
    }

    /// <summary>
    /// The quantity is not clamped, so a negative delta can take q below zero; the return value is
    /// true in every case.
    /// </summary>
    public static bool ChangeQuantity(this SlotItemS _slotItemS, int _delta)
    {
        _slotItemS.q += _delta;
        return true;
    }
}

public class Actor : SerializedMonoBehaviour
{
	[FoldoutGroup("Actor")] public string path;
	[FoldoutGroup("Actor")] public Sprite icon;
    [FoldoutGroup("Actor")] public UiActorDescription uiAd;
    [FoldoutGroup("Actor")] public JLang.Data fullName;
    [FoldoutGroup("Actor")] public JLang.LongData description;
    [FoldoutGroup("Actor")] public Vector3 centerOffset;
    [FoldoutGroup("Actor")] public StatR priceR;
    [FoldoutGroup("Actor")] public List<Option> opts_applied;
    [FoldoutGroup("Actor")] public int idx = 100;
    [HideInInspector] public Transform tr;
    [HideInInspector] public Rigidbody rg;
    [HideInInspector] public PhotonView pView;
    protected Pawn attacker;

    protected virtual void Awake()
    {
        tr = transform;
        rg = GetComponent<Rigidbody>();
        pView = GetComponent<PhotonView>();

        // Each Awake starts the applied options as an empty list, replacing whatever was
        // serialized.
        opts_applied = new List<Option>();
    }

    virtual public void OnDestroy()
    {
    }

    virtual public void OnGameStateChaged(GameManager.State _state)
    {
    }

    /// <summary>
    /// Makes a copy of this prefab: a networked one as a scene object, others locally. Level and
    /// condition are not applied.
    /// </summary>
    public virtual Actor Instantiate(Vector3 pos, Quaternion rot, int minLv, int maxLv, float minCon, float maxCon)
    {                
        // Looked up again rather than read from the cached field, so the choice holds even when
        // Awake has not run on this object.
        pView = GetComponent<PhotonView>();
        if (pView == null)
        {
            return Instantiate(this, pos, rot);
        }
        else
        {
            // Scene objects belong to the room rather than to a player; group 0 and no
            // instantiation data are passed, and path must name the prefab as Photon loads it.
            return PhotonNetwork.InstantiateSceneObject(path, pos, rot, 0, null).GetComponent<Actor>();
        }
    }
}
