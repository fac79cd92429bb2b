/*
 * Tracks whether the player-info panel is shown and which tab is selected, and forwards both to
 * the UiPlayer singleton. Start hides UiPlayer's root and shows only the tab toggles marked
 * available. Toggle_playerInfo shows or hides the tab and opens UiPlayer on the type last set by
 * OnToggle_tabs, which maps the selected toggle's name to a UiPlayer.Type.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;

public class UiPlayerInfoManager : MonoBehaviour
{
	public GameObject tab;
	public static UiPlayerInfoManager ins;
	public bool isShowPlayerInfo;

	[System.Serializable]
	public class ToggleInfo
	{
		public GameObject toggle;
		public bool isAvailable;
	}

	private Pawn player;
	private UiPlayer.Type uiInvenType;
	public List<ToggleInfo> toggleAvailables;

	void Awake()
	{
		ins = this;
	}

	// Use this for initialization
	void Start ()
	{
		if (UiPlayer.ins.r.root.gameObject.activeSelf)
		{
			UiPlayer.ins.r.root.gameObject.SetActive(false);
		}
		if (tab)
		{
			for (int i = 0; i < toggleAvailables.Count; i++)
			{
				toggleAvailables[i].toggle.gameObject.SetActive(toggleAvailables[i].isAvailable);
			}
		}
	}

	public void Toggle_playerInfo(bool isOn)
	{
		isShowPlayerInfo = isOn;
		if (tab)
		{
			tab.gameObject.SetActive(isShowPlayerInfo);
		}
		
		if (isShowPlayerInfo)
		{
			UiPlayer.ins.ToggleOn(uiInvenType);
		}
		else
		{
			UiPlayer.ins.ToggleOff();
		}
	}

	public void OnToggle_tabs(Toggle toggle)
	{
		// Ignores the toggle being switched off, so only the newly selected tab sets the type.
		if (!toggle.isOn) return;
		switch (toggle.name)
		{
		case "tgl_inventory":
			uiInvenType = UiPlayer.Type.Invetory;
			break;
		case "tgl_craft":
			uiInvenType = UiPlayer.Type.Craft;
			break;
		case "tgl_skill":
			uiInvenType = UiPlayer.Type.Skill;
			break;
		case "tgl_character":
			uiInvenType = UiPlayer.Type.Character;
			break;
		}
		// A toggle name matching no case leaves uiInvenType unchanged, so the previous type is
		// sent again.
		UiPlayer.ins.SetInvenType(uiInvenType);
	}
}
