/*
 * Serializable saved state of a slot item, plus an extension that adds such states to an inventory
 * list. AddSlotItemS merges into an existing entry that matches on path, l, skin name and skin
 * grade by changing its quantity. With no match it sets the quantity and appends the given state.
 * Duplicate makes a deep copy through a JSON round trip, which drops the NonSerialized fields.
 * owner and p are then copied back by reference, while ins stays null and canUse returns to true.
 */
using JetBrains.Annotations;
using Newtonsoft.Json;
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using UnityEngine;



public static class SlotItemStatic
{
    //==========List<SlotItemS>
    public static void AddSlotItemS(this List<SlotItemS> _toSisS, SlotItemS _siS, int _qunatity)
    {
        bool isQuantityMutable = true;

        if (isQuantityMutable)
        {
            Debug.Log(string.Concat(_toSisS.Count, "/", _siS.skinS.gr, "/", _siS.l));
            // Matching compares skin name and grade values, not SkinS objects, so equal skins held
            // in separate objects still merge.
            SlotItemS invenSiS = _toSisS.Find(x => x.path == _siS.path && x.l == _siS.l && x.skinS.na == _siS.skinS.na && x.skinS.gr == _siS.skinS.gr);

            if (invenSiS != null)
            {

                Debug.Log("???????????");
                invenSiS.ChangeQuantity(_qunatity);
                // Only the local parameter is cleared here; the caller's own reference is
                // unchanged and that state is not added to the list.
                _siS = null;
            }
            else
            {
                _siS.SetQuantity(_qunatity);
                _toSisS.Add(_siS);

            }
        }
        else
        {
            _siS.SetQuantity(_qunatity);
            _toSisS.Add(_siS);
        }
    }

}

[Serializable]
public class SlotItemS
{
    public string path;
    public bool isNew;


    [NonSerialized]  public Actor owner;
    [NonSerialized] public SlotItem p;
    [NonSerialized] public SlotItem ins;

    public SkinS skinS;

    public int l = 1;
    public int q = 1;

    public int slot = 1000;
    public int btn = -1;

    [NonSerialized] public bool canUse = true;
    public StatS price;

    public List<int> subSiSlot;


    public List<StatS> statSs;
    public List<ActorData> datas;



    public List<string> socketeds;
    public SlotItemS()
    {        
    }

    public SlotItemS Duplicate()
    {        
        SlotItemS copy = JsonConvert.DeserializeObject<SlotItemS>(JsonConvert.SerializeObject(this));
        copy.owner = owner;
        copy.p = p;
        return copy;
    }



    public void RegistOption(Actor _owner, int _lv)
    {

    }

    public Thing.Type GetThingType()
    {
        // Loads the prefab from Resources by path on first use and caches it in p; the cast needs
        // the loaded SlotItem to be a Thing.
        if (p == null) p = Resources.Load<SlotItem>(path);
        return ((Thing)p).type;
    }
}
