/*
 * Builds and refreshes a scoreboard popup listing exposed controllables, either one list per
 * allowed faction or one shared list. Start waits for the Stage and sizes the popup from the
 * number of lists. It clones one list template per list and registers each list's content
 * transform in playerLiRoots. Show opens the popup, describes the connection and room, and widens
 * the popup for the result panel once the game has finished. It then calls UpdateUI, which
 * destroys the previous rows, sorts the controllables and instantiates one row each, laid out by
 * stage mode. Hide, Toggle and the close button shut it and restore local input.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class UiPlayerList : SerializedMonoBehaviour
{
	public static UiPlayerList ins;

	[SerializeField] private GameObject rootGo;
	[SerializeField] private RectTransform popupRt;
	[SerializeField] private RectTransform resultRt;
	[SerializeField] private GameObject p_playerList;
	[SerializeField] private GameObject p_playerLi;
	[SerializeField] private Text txt_roomName;
	[SerializeField] private Text txt_info;
	[SerializeField] private Text txt_roomInfo;
	[SerializeField] private Text txt_localRank;
	[SerializeField] private Text txt_rewardGold;
	[SerializeField] private Text txt_rewardExp;

	public Dictionary<Faction, Transform> playerLiRoots = new Dictionary<Faction, Transform>();
	private List<Controllable> exposedCtrls;
	private int listCnt;
	private Dictionary<Faction, int> rankings = new Dictionary<Faction, int>();
	private List<GameObject> uiPlayerLis = new List<GameObject>();
	public bool isShown;
	/// <summary>
	/// Indexed by listCnt - 1, so one, two or three lists give widths 900, 1100 or 1200, and
	/// listCnt must stay between 1 and 3.
	/// </summary>
	private float[] popupWidths = new float[] {900, 1100, 1200};

	void Awake()
	{
		// Templates are hidden here, so each clone is activated explicitly after Instantiate.
		p_playerList.gameObject.SetActive(false);
		p_playerLi.gameObject.SetActive(false);
		rootGo.SetActive(false);
		ins = this;
	}

	IEnumerator Start()
	{
		// Gives Stage one frame to assign its instance before its mode and factions are read
		// below.
		if (Stage.ins == null)
		{
			yield return null;
		}
		// BattleRoyal and Wave put everyone in a single list. Other modes get one list per allowed
		// faction.
		switch (Stage.ins.mode)
		{
		case Stage.Mode.BattleRoyal:
		case Stage.Mode.Wave:
			txt_info.text = string.Empty;
			listCnt = 1;
			break;
		default:
			listCnt = Stage.ins.allowedFactions.Count;
			break;
		}
		// Example: a stage with two allowed factions gives listCnt 2 and a popup width of 1100.
		popupRt.sizeDelta = new Vector2(popupWidths[listCnt - 1], popupRt.sizeDelta.y);
		for (int i = 0; i < listCnt; i++)
		{
			FactionInfo _fInfo = Stage.ins.allowedFactions[i].GetInfo();
			GameObject _go = Instantiate(p_playerList);
			_go.SetActive(true);
			// Each clone is attached under the template's parent, beside the hidden template.
			Transform _t = _go.AttachTo(p_playerList.transform.parent, Vector2.zero);
			switch (Stage.ins.mode)
			{
			case Stage.Mode.BattleRoyal:
			case Stage.Mode.Wave:
				_t.Search("header").gameObject.SetActive(false);
				// The single list is keyed by Faction.None, which the BattleRoyal and Wave rows in
				// UpdateUI look up.
				playerLiRoots.Add(Faction.None, _t.Search("content"));
				rankings.Add(Faction.None, 0);
				break;
			default:
				_t.Search("txt_factionName").GetComponent<Text>().text = _fInfo.title.ToStr();
				_t.Search("img_factionIcon").GetComponent<Image>().sprite = _fInfo.icon;
				_t.Search("header").GetComponent<Image>().color = _fInfo.color;
				playerLiRoots.Add(Stage.ins.allowedFactions[i], _t.Search("content"));
				rankings.Add(Stage.ins.allowedFactions[i], 0);
				break;
			}
		}
		// UpdateUI returns early while the component is disabled, so no rows are built until Show
		// enables it.
		enabled = false;
	}

	public void Show(Faction _faction = Faction.A, int _spawnDelay = -1)
	{
		isShown = true;
		enabled = true;
		rootGo.SetActive(true);
		App.ins.ToggleBannerUpperCenter(true);
		// Local input updates stay suspended while the popup is open. Hide turns them back on.
		UiControl.ins.isUpdateLocalInput = false;
		if (PhotonNetwork.offlineMode)
		{
			txt_roomName.text = "Offline mode";
		}
		else if (PhotonNetwork.connected)
		{
			if (PhotonNetwork.inRoom)
			{
				// Assumes the room properties "stage", "mode" and "version" hold a string, a
				// Stage.Mode and a float. Any other type throws InvalidCastException.
				txt_roomName.text = (string)PhotonNetwork.room.CustomProperties["stage"]
									+ "/" + (Stage.Mode)PhotonNetwork.room.CustomProperties["mode"]
									+ "/" + (float)PhotonNetwork.room.CustomProperties["version"];
			}
			else
			{
				txt_roomName.text = "Connected / Not in game room";
			}
		}
		else
		{
			txt_roomName.text = "Online mode / Not connected";
		}

		switch (GameManager.ins.state)
		{
		case GameManager.State.Finish:
			resultRt.gameObject.SetActive(true);
			resultRt.SetAsLastSibling();
			// Adds 200 to the width for the result panel. It is made the last sibling so it sits
			// after the lists, e.g. 900 becomes 1100 for one list.
			popupRt.sizeDelta = new Vector2(popupWidths[listCnt - 1] + 200, popupRt.sizeDelta.y);
			break;
		default:
			resultRt.gameObject.SetActive(false);
			popupRt.sizeDelta = new Vector2(popupWidths[listCnt - 1], popupRt.sizeDelta.y);
			break;
		}
		
		UpdateUI();
    }

	public void Hide(bool _isTurnOffBanner)
	{
		isShown = false;
		if (_isTurnOffBanner)
		{
			App.ins.ToggleBannerUpperCenter(false);
		}
		enabled = false;
		rootGo.SetActive(false);
		UiControl.ins.isUpdateLocalInput = true;
    }

	public void Toggle()
	{
        // enabled is flipped first only to choose the branch. Show sets it true again and Hide
        // sets it false, and Show runs with its default arguments.
        enabled = !enabled;
		if (enabled)
		{
            Show();
		}
		else
		{
            Hide(true);
		}
	}

	public void UpdateUI()
	{
		if (!enabled) return;
		// Old rows are destroyed before each rebuild so rows do not pile up across refreshes.
		uiPlayerLis.DestroyImmediateAndClear();
		exposedCtrls = GameManager.ins.GetExposedCtrls();
		if (exposedCtrls == null) return;
		if (exposedCtrls.Count <= 0) return;
		// Keeps exposed controllables and sorts them by higher score, then more kills, then fewer
		// deaths, then earlier spawnTime. Example: with equal scores and 3 kills each, 1 death
		// ranks above 2 deaths.
		exposedCtrls = exposedCtrls.FindAll(x => x.isExposed)
			.OrderByDescending(x => x.score)
			.ThenByDescending(x => x.kills)
			.ThenBy(x => x.deaths)
			.ThenBy(x => x.spawnTime)
			.ToList();
		// Counters restart at zero per allowed faction on every refresh. The Faction.None key
		// added in Start is dropped here, so a faction incremented below must be in
		// allowedFactions.
		rankings.Clear();
		for (int i = 0; i < Stage.ins.allowedFactions.Count; i++)
		{
			rankings.Add(Stage.ins.allowedFactions[i], 0);
		}
		for (int i = 0; i < exposedCtrls.Count; i++)
		{
			Controllable _ctrl = exposedCtrls[i];
			// The cast runs for every entry, so every exposed controllable must be a Pawn, even
			// though only the Wave and default branches read _pawn.
			Pawn _pawn = (Pawn)_ctrl;
			GameObject _go = Instantiate(p_playerLi);
			_go.gameObject.SetActive(true);
			Transform _t = null;
			switch (Stage.ins.mode)
			{
			// Tutorial numbers rows by overall position i + 1 within each faction's list.
			case Stage.Mode.Tutorial:
				_t = _go.AttachTo(playerLiRoots[_ctrl.faction], Vector2.zero);
				_t.Find("txt_name").GetComponent<Text>().text = (i + 1) + ". " + _ctrl.uiMarkCtrl.displayedName;
				_t.Find("txt_kd").GetComponent<Text>().text = _ctrl.kills + "K / "
															+ _ctrl.deaths + "D";
				_t.Find("txt_record").GetComponent<Text>().text = "튜토리얼 진행중";
				break;
			case Stage.Mode.BattleRoyal:
				_t = _go.AttachTo(playerLiRoots[Faction.None], Vector2.zero);
				_t.Find("img_icon").GetComponent<Image>().sprite = _ctrl.icon;
				_t.Find("txt_record0").GetComponent<Text>().text = _ctrl.kills + "K / "
																+ _ctrl.deaths + "D";
				_t.Find("txt_record1").GetComponent<Text>().text = _ctrl.score.ToString("N0");
				// A position is revealed only for dead players or after the game has finished.
				// Living players get "?." and an alive label.
				if (_ctrl.hp.c <= 0 || GameManager.ins.state == GameManager.State.Finish)
				{
					_t.Find("txt_name").GetComponent<Text>().text = (i + 1) + ". " + _ctrl.uiMarkCtrl.displayedName;
					_t.Find("txt_record").GetComponent<Text>().text = JMethod.ToMinuteAndSecond(_ctrl.score);
					// The local player's rank and reward texts are filled here, calling
					// SendRewardTo on each refresh while this condition holds.
					if (_ctrl.isLocal)
					{
						txt_localRank.text = (i + 1).ToString();
						Reward _reward = GameManager.ins.SendRewardTo(_ctrl);
						txt_rewardGold.text = _reward.equation_gold;
						txt_rewardExp.text = _reward.equation_exp;
					}
				}
				else
				{
					_t.Find("txt_name").GetComponent<Text>().text = "?. " + _ctrl.uiMarkCtrl.displayedName;
					_t.Find("txt_record").GetComponent<Text>().text = "Alive".ToLang("생존중");
				}
				break;
			case Stage.Mode.Wave:
				// Wave uses the single list, but numbers rows with a per-faction counter.
				rankings[_ctrl.faction]++;
				_t = _go.AttachTo(playerLiRoots[Faction.None], Vector2.zero);
				_t.Find("img_icon").GetComponent<Image>().sprite = _ctrl.icon;
				_t.Find("txt_rank").GetComponent<Text>().text = GameInfo.ins.rankInfo.infos[_pawn.s.rank].name.ToStr() + " lv." + _pawn.s.l;
				_t.Find("txt_name").GetComponent<Text>().text = rankings[_ctrl.faction] + ". " + _ctrl.uiMarkCtrl.displayedName;
				_t.Find("txt_record0").GetComponent<Text>().text = _ctrl.kills + "K / "
					+ _ctrl.deaths + "D";
				_t.Find("txt_record1").GetComponent<Text>().text = _ctrl.score.ToString("N0");
				break;
			default:
				// Rows are numbered within their faction. Example: the fourth-sorted controllable,
				// if it is the second from faction A, shows "2.".
				rankings[_ctrl.faction]++;
				_t = _go.AttachTo(playerLiRoots[_ctrl.faction], Vector2.zero);
				_t.Find("img_icon").GetComponent<Image>().sprite = _ctrl.icon;
				_t.Find("txt_rank").GetComponent<Text>().text = GameInfo.ins.rankInfo.infos[_pawn.s.rank].name.ToStr() + " lv." + _pawn.s.l;
				_t.Find("txt_name").GetComponent<Text>().text = rankings[_ctrl.faction] + ". " + _ctrl.uiMarkCtrl.displayedName;
				_t.Find("txt_record0").GetComponent<Text>().text = _ctrl.kills + "K / "
					+ _ctrl.deaths + "D";
				_t.Find("txt_record1").GetComponent<Text>().text = _ctrl.score.ToString("N0");
				break;
			}
			uiPlayerLis.Add(_go);
		}
		txt_roomInfo.text = string.Empty;
    }

    public void OnClick_close()
    {
        Hide(true);
    }

    public void OnClick_quit()
    {
		// Only the confirming answer disconnects from Photon.
		Jui.ins.ShowPopupYesNo("Do you want to quit?".ToLang("진행중인 게임에서 나가시겠습니까?"), delegate {
			PhotonNetwork.Disconnect();
		});
	}
	
	public void OnClick_globalRanking()
	{
		App.ins.ShowLeaderBoards();
	}
}
