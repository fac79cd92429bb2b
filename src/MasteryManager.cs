/*
 * Stores mastery descriptions on a static instance set in Awake, and the GetInfo extension
 * searches that list linearly for a Mastery's entry.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class MasteryInfo
{
	public Mastery						mastery;
	public Sprite						icon;
	public JLang.Data					name;
	public JLang.Data					description;
	public Dictionary<StatType, float>	weight;
	public List<Option>					options;
}

#region static
static public class MasteryStatic
{
	static public MasteryInfo	GetInfo(this Mastery _mastery){
		// Returns the first match, or null when none matches; it needs the manager's Awake to have
		// run first.
		return	MasteryManager.ins.masteries.Find(x=>x.mastery == _mastery);
	}
}
#endregion

public class MasteryManager : MonoBehaviour
{
	public static	MasteryManager	ins;

	public UiMasteryLi				p_li;

	public List<MasteryInfo>		masteries;

	void	Awake(){
		ins	= this;
	}

	public void	CheckAndShowMasteryPopup(Pawn _pawn){
	}
}
