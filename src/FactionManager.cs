/*
 * Looks up display data, such as color, icon and title, for each faction from an inspector-filled
 * list, through a static singleton.
 */
using System;
using System.Collections.Generic;
using static JLang;
using UnityEngine;

[Serializable]
public class FactionInfo {
    public Faction         faction;
    public Color           color;
    public Sprite          icon;
    public Data         title;
}

public class FactionManager : MonoBehaviour {

public static FactionManager ins;
    public List<FactionInfo> factionInfos;

    private void Awake() {
        // Only the first instance becomes ins; later ones return early.
        if(ins) return;
        ins = this;
    }

    public FactionInfo GetFactionInfo(Faction _faction) {
        // Returns the first matching entry, or null when no entry has that faction.
        return factionInfos.Find((x) => x.faction == _faction);
    }
	
	public bool IsEnemy(Controllable a, Controllable b) {
		return false;
	}
}
