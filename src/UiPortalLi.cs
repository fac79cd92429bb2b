/*
 * Fills one stage entry of a stage list and forwards a click on it. UpdateUi stores the stage and
 * writes its title, level range and quest marker. It shows a lock unless the stage can be entered,
 * and sets one icon per allowed faction and per allowed thing type. OnClick_enterDestination
 * closes UiStageSelect and passes the stored stage to its selection event.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class UiPortalLi : MonoBehaviour
{
	public Text txt_title;
	public Text txt_lv;
	public Text txt_roomCnt;
	public Text txt_playerCnt;
	public Image img_hasQuest;
	public Image img_lock;
	public Image[] emptyFactionIcons;
	public Image[] emptyThingTypeIcons;

	[HideInInspector] public Stage stage;

	public void UpdateUi(Stage _stage, bool hasActiveQuest)
	{
		stage = _stage;
		txt_title.text = _stage.title.ToStr();
		txt_lv.text = "Lv." + _stage.allowedLv.min + " ~ Lv." + _stage.allowedLv.max;
		img_hasQuest.enabled = hasActiveQuest;
		bool _canEnter = false;
		// Stages below index 1000 unlock once the first pawn's stageIdx reaches them, e.g.
		// stageIdx 3 opens 0 to 3. Index 1000 and above is always open.
		if (_stage.idx < 1000) 
		{
			_canEnter = _stage.idx <= User.ins.s.pawnSs[0].stageIdx;
		} 
		else 
		{
			_canEnter = true;
		}

		img_lock.gameObject.SetActive(!_canEnter);
		int iterator = 0;
		for (int i = 0; i < emptyThingTypeIcons.Length; i++)
		{
			emptyThingTypeIcons[i].gameObject.SetActive(false);
		}
		for (int i = 0; i < stage.allowedFactions.Count; i++)
		{
			// emptyFactionIcons needs at least as many entries as the stage has allowed factions.
			emptyFactionIcons[iterator].gameObject.SetActive(true);
			emptyFactionIcons[iterator].sprite = FactionManager.ins.GetFactionInfo(stage.allowedFactions[i]).icon;
			iterator++;
		}
		if (GameInfo.ins == null)
		{
			GameInfo.ins = FindObjectOfType<GameInfo>();
		}
		if (GameInfo.ins)
		{
			iterator = 0;
			for (int i = 0; i < stage.allowedThingTypes.Count; i++)
			{
				emptyThingTypeIcons[iterator].gameObject.SetActive(true);
				emptyThingTypeIcons[iterator].sprite = GameInfo.ins.GetThingTypeInfo(stage.allowedThingTypes[i]).icon;
				iterator++;
			}
			// An empty allowedThingTypes list shows an icon for every thing type in GameInfo, so
			// emptyThingTypeIcons must be at least that long.
			if (stage.allowedThingTypes.Count == 0)
			{
				for (int i = 0; i < GameInfo.ins.thingTypes.Count; i++)
				{
					emptyThingTypeIcons[i].gameObject.SetActive(true);
					emptyThingTypeIcons[i].sprite = GameInfo.ins.thingTypes[i].icon;
					iterator++;
				}
			}
		}
	}

	public void UpdateRoomAndPlayerCnt(int _roomCnt, int _playerCnt)
	{
		txt_roomCnt.text = "Rooms : ".ToLang("게임룸 : ") + _roomCnt;
		txt_playerCnt.text = "Players : ".ToLang("플레이어수 : ") + _playerCnt;
	}

	public void OnClick_enterDestination()
	{
		UiStageSelect.ins.ToggleOff();
		// With no listener registered, the click only logs the stage path.
		if (UiStageSelect.ins.e_onStageSelected != null) {
			UiStageSelect.ins.e_onStageSelected.Invoke(stage);
		} else {
			Debug.Log("UnityJ : " + stage.path);
		}
    }
}
