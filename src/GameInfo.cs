/*
 * Holds game-wide lookup data: grade, thing-type and buff entries, skin names, rank info and a
 * fixed table of slot types. A single GameInfo instance is exposed through ins. The extension
 * methods let a Grade, Thing.Type or Slot.Type fetch its info directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using UnityEngine;

[Serializable]
public class GradeInfo
{
    public Grade grade;
    public Color color;
    public JLang.Data name;
}

[Serializable]
public class SlotTypeInfo
{
    public JLang.Data name = new JLang.Data();
    public bool isShortcutAvailable;

    public SlotTypeInfo(string _en, string _ko, bool _isShortcutAvailable)
    {
        name.en = _en;
        name.ko = _ko;
        isShortcutAvailable = _isShortcutAvailable;
    }
}

[Serializable]
public class ThingTypeInfo
{
    public Thing.Type type;
    public Sprite icon;
    public JLang.Data name;
}

public static class SlotItemManagerStatic
{
    /// <summary>
    /// Reads the static table, so a slot type missing from slotTypes throws KeyNotFoundException.
    /// </summary>
    public static SlotTypeInfo GetInfo(this Slot.Type _slotType)
    {
        return GameInfo.slotTypes[_slotType];
    }

    public static GradeInfo GetInfo(this Grade _grade)
    {
        // List.Find returns null when no grade entry matches. The call needs ins to be set.
        return GameInfo.ins.grades.Find(x => x.grade == _grade);
    }

    public static ThingTypeInfo GetInfo(this Thing.Type _type)
    {
        return GameInfo.ins.thingTypes.Find(x => x.type == _type);
    }
}

public class GameInfo : SerializedMonoBehaviour
{
    public static GameInfo ins;
    public List<ThingTypeInfo> thingTypes;
    public List<GradeInfo> grades;
    public List<Buff> buffs;
    public string[] allCharcterSkins;
    public string[] allMainWeaponSkinsForAi;
    public RankInfo rankInfo;

    private List<Skin> skins = new List<Skin>();

    /// <summary>
    /// The first instance to wake becomes ins. Any later one returns early and loads no skins.
    /// </summary>
    private void Awake()
    {
        if (ins)
            return;
        ins = this;
        // Loads every Skin asset under a Resources folder named Skin.
        skins = Resources.LoadAll<Skin>("Skin").ToList();
    }

    public ThingTypeInfo GetThingTypeInfo(Thing.Type _thingType)
    {
        return thingTypes.Find(x => x.type == _thingType);
    }

    /// <summary>
    /// Matches by asset name and returns null if none matches. It needs ins to have run Awake.
    /// </summary>
    public static Skin GetSkinPrefab(string _skinNa)
    {
        return ins.skins.Find(x => x.name == _skinNa);
    }

    /// <summary>
    /// Maps each slot type to its English and Korean names and to whether it can be placed on a
    /// shortcut.
    /// </summary>
    public static Dictionary<Slot.Type, SlotTypeInfo> slotTypes = new Dictionary<Slot.Type, SlotTypeInfo>()
    {
        { Slot.Type.WeaponA, new SlotTypeInfo("Small Weapon", "소형무기", true) },
        { Slot.Type.WeaponB, new SlotTypeInfo("Medium Weapon", "중형무기", true)  },
            
        { Slot.Type.HandL, new SlotTypeInfo("Left Hand", "왼손", true) },
        { Slot.Type.HandR, new SlotTypeInfo("Right Hand", "오른손", true) },
            
        { Slot.Type.Amor, new SlotTypeInfo("Amor", "장갑", false) },
        { Slot.Type.Accesary, new SlotTypeInfo("Accesary", "액세서리", false) },
            
        { Slot.Type.ActiveSkill, new SlotTypeInfo("Active Skill", "액티브스킬", true) },
        { Slot.Type.PassiveSkill, new SlotTypeInfo("Passive Skill", "패시브스킬", false) },
            
        { Slot.Type.Consumable, new SlotTypeInfo("Consumalbe", "소모품", true) },
        { Slot.Type.Utility, new SlotTypeInfo("Utility", "유틸리티", false) },
            
        { Slot.Type.HumanMelee, new SlotTypeInfo("Melee", "근접무기", false) },

        { Slot.Type.Pistol, new SlotTypeInfo("Pistol", "권총", false) }
    };
}
