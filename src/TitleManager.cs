/*
 * Drives the title screen. Start plays music, chooses offline or online mode, connects to Photon
 * when online and readies the quick play button; OnJoinedLobby finishes that setup, either from
 * PUN's callback or directly when offline. Escape closes the open panel or asks to quit.
 * IEnum_tryConnectToGameRoom polls the room list for a matching room and picks a stage, then
 * either asks for an update when a newer version is seen or loads the stage scene through
 * SceneControl.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;

public class TitleManager : MonoBehaviour
{
	public enum Type
	{
		SelectGameMode,
		SelectStage,
		AutoConnect,
		Sandbox
	}
	[SerializeField]	Type	type;

	[SerializeField]	AudioClip	ac_bgm;
	[SerializeField]	float	bgmVol	= 0.3f;

	[SerializeField]	Pawn		pawn;

	[SerializeField]	Text		txt_version;
	[SerializeField]	Text		txt_connectState;
	[SerializeField]	Text		txt_btnWait;
	[SerializeField]	Text		txt_btnStatus;
	[SerializeField]	Text		txt_btnQuickPlay;
	[SerializeField]	Text		txt_btnQuickPlayMark;
	[SerializeField]	Button		btn_quickPlay;

	[SerializeField]	UiInventoryManager			uiInven;
	[SerializeField]	UiCharacterManager			uiCharacter;
	[SerializeField]	UiGamble					uiGamble;
	[SerializeField]	UiGetGold					uiGetGold;
	[SerializeField]	UiGameModeSelect			uiGameModeSelect;

	bool	isGameStarted;

	IEnumerator	Start(){
		txt_version.text	= "Ver." + App.ins.version;
		btn_quickPlay.interactable	= false;

		SceneControl.ins.r.aSources_bgm[0].clip		= ac_bgm;
		SceneControl.ins.r.aSources_bgm[0].volume	= bgmVol;
		SceneControl.ins.r.aSources_bgm[0].Play();
		SceneControl.ins.r.aSources_ambient[0].Stop();

		SceneControl.ins.ToggleLodingUiMini(false, string.Empty);

		PhotonNetwork.offlineMode	= true;
		// Stored best-region codes are folded into broader ones: kr, au, jp and in become asia,
		// and usw, sa and cae become us; asia, eu and any other value stay as stored.
		switch (PlayerPrefs.GetString("PUNCloudBestRegion")){
		case "asia":
			break;
		case "kr":case "au":case "jp":case "in":
			PlayerPrefs.SetString("PUNCloudBestRegion", "asia");
			break;
		case "eu":
			break;
		case "usw":case "sa":case "cae":
			PlayerPrefs.SetString("PUNCloudBestRegion", "us");
			break;
		}

		// Offline mode stays on only when the device reports no reachability; any other state
		// switches to online and shows whether PUN is already connected.
		switch (Application.internetReachability){
		case NetworkReachability.NotReachable:
			PhotonNetwork.offlineMode	= true;

			Jui.ins.ShowToast(
				Jui.Type.Error,
				JLang.Get("Internet not connected. Proceed in offline mode.", "인터넷이 연결되지 않았습니다. 오프라인 모드로 진행됩니다."),
				3.0f,
				true, true);
			txt_connectState.text	= JLang.Get("Offline mode", "오프라인 모드");
			break;
		default:
			if (PhotonNetwork.connected == true){
				txt_connectState.text	= "Connected";
			}else{
				txt_connectState.text	= "Not connected";
			}
			PhotonNetwork.offlineMode	= false;
			break;
		}

		PhotonNetwork.autoJoinLobby	= true;

		// Offline mode joins no lobby, so OnJoinedLobby is called directly to finish setup;
		// online, it runs when PUN reports the lobby join.
		if(PhotonNetwork.offlineMode){
			OnJoinedLobby();
		}else{
			if (App.ins.isUsePhotonServerAsTest){
	            PhotonNetwork.PhotonServerSettings.AppID    = App.ins.photonAppId_test;
	            // The string given to ConnectUsingSettings is PUN's game version, so the _test
	            // suffix keeps test clients apart from main-server clients.
	            PhotonNetwork.ConnectUsingSettings(App.ins.gameName + "_test");
			}else{
	            PhotonNetwork.PhotonServerSettings.AppID    = App.ins.photonAppId_main;
	            PhotonNetwork.ConnectUsingSettings(App.ins.gameName);
			}

			txt_connectState.text	= JLang.Get("Connecting", "접속중");

			Toggle_playBtn(false, JLang.Get("Connecting", "접속중"));
		}

		if(PhotonNetwork.offlineMode){
			btn_quickPlay.interactable	= true;
			Toggle_playBtn(true, string.Empty);
		}

		// One frame is yielded before the pawn gets the user's first pawn data and OnSSetted runs.
		yield return null;
		pawn.s		= User.ins.s.pawnSs[0];
		pawn.OnSSetted();

		User.ins.AddGold(0);

		App.ins.ToggleBannerUpperCenter(true);

		// This hides a fade screen that is still on; if it isn't on, the call returns at once.
		SceneControl.ins.ToggleFadeScreen(false);
	}

	void	Update(){
		// Escape closes only the first open panel, in this order: inventory, character view,
		// gamble, gold. The quit prompt appears only when none of them is open, and when the
		// character flag is set but the view isn't shown, Escape does nothing.
		if(Input.GetKeyDown(KeyCode.Escape)){
			if(uiInven.isExpanded){
				uiInven.Shirink();
			}else if(uiCharacter.isOnUiCharacterShowing){
				if(uiCharacter.isUiCharacterShown){
					uiCharacter.Hide();
				}
			}else if(uiGamble.isShown){
				uiGamble.Hide();
			}else if(uiGetGold.isShown){
				uiGetGold.Hide();
			}else{
				Jui.ins.ShowPopupYesNo(
					JLang.Get("Quit game?", "게임을 종료하시겠습니까?"),
					()=>{ Application.Quit(); },
					null);
			}
		}
	}

	void	OnJoinedLobby(){
		if(PhotonNetwork.offlineMode == false)
		{
			txt_connectState.text	= JLang.Get("Connected : ", "접속완료 : ")
				+ PhotonNetwork.CloudRegion.ToString().ToUpper() + " - " + App.ins.gameName
				;
			Toggle_playBtn(true, string.Empty);

			if(App.ins.isUsePhotonServerAsTest){
				txt_connectState.text+= "_testServer";
			}else{
				txt_connectState.text+= "_mainServer";
			}
		}

		// This runs in both modes, so the nickname and the enabled quick play button are set even
		// offline.
		PhotonNetwork.player.NickName	= User.ins.csd.nick;

		btn_quickPlay.interactable	= true;
	}
	void	Toggle_playBtn(bool _isOn, string _stauts){
		txt_btnWait.gameObject.SetActive(!_isOn);
		txt_btnStatus.gameObject.SetActive(!_isOn);
		txt_btnQuickPlay.gameObject.SetActive(_isOn);
		txt_btnQuickPlayMark.gameObject.SetActive(_isOn);

		btn_quickPlay.interactable	= _isOn;

		txt_btnStatus.text	= _stauts;
	}

	public void	OnClikc_quickPlay(){
		uiGameModeSelect.Show();
	}

	public IEnumerator	IEnum_tryConnectToGameRoom(Stage.Mode _mode, string _stageName, bool _isRandomStage){
		// Only the first call proceeds; this class never clears isGameStarted, so later calls do
		// nothing, even after an update prompt.
		if(!isGameStarted){
			isGameStarted	= true;

			SceneControl.ins.ToggleFadeScreen(true);
			SceneControl.ins.ToggleLodingUiMini(true, JLang.Get("Loading...", "로딩중..."));

			switch (_mode){
				case Stage.Mode.Tutorial:{
					// Tutorial mode skips matchmaking: it disconnects, switches to offline mode
					// and loads the named stage's scene at once.
					var	stageInfo	= SceneControl.ins.stageInfos.Find(x=>x.name == _stageName);
					SceneControl.ins.stage	= stageInfo;

					PhotonNetwork.Disconnect();
					PhotonNetwork.offlineMode	= true;
					SceneControl.ins.ChangeScene(stageInfo.sceneName, true, false, TextAnchor.UpperRight, GADBannerSize.SMART_BANNER, 0);
					yield break;
				}
			}

			SceneControl.ins.photonRoomName	= string.Empty;

			SceneControl.ins.ToggleLodingUiMini(true, JLang.Get("Serching a game room...", "게임룸을 찾고 있습니다."));

			RoomInfo	roomFound	= null;
			float		highestVersionInServer	= 0;
			// The room list is polled up to five times, one second apart: t runs 5, 4, 3, 2, 1, so
			// a search with no match takes about five seconds.
			float	t	= 5;
			while(t > 0){
				var	rooms	= PhotonNetwork.GetRoomList();
				for (int i = 0; i < rooms.Length; i++){
					var		stageName_	= (string)rooms[i].CustomProperties["stage"];
					// The version, isTest and mode properties must be present with exactly these
					// types, or the unboxing cast throws.
					float	version_	= (float)rooms[i].CustomProperties["version"];
					bool	isTest_		= (bool)rooms[i].CustomProperties["isTest"];
					var	mode_		= (Stage.Mode)rooms[i].CustomProperties["mode"];

					//	서버 중 가장 높은 버전을 찾는다.
					if(version_ > highestVersionInServer){
						highestVersionInServer	= version_;
					}

					if (_isRandomStage){
						// A random-stage match needs an open, not-full room of the same mode and
						// exactly the same version that isn't a test room; the other branch also
						// requires the stage name.
						if(
							rooms[i].IsOpen
							&& rooms[i].PlayerCount < rooms[i].MaxPlayers
							&& mode_ == _mode
							&& version_ == App.ins.version
							&& !isTest_
						)
						{
							// A match ends the scan, so rooms after it in the list don't count
							// toward highestVersionInServer.
							roomFound	= rooms[i];
							SceneControl.ins.stage				= SceneControl.ins.stageInfos.Find(x=>x.name == stageName_);
							SceneControl.ins.photonRoomName	= roomFound.Name;
							print(SceneControl.ins.photonRoomName);
							break;
						}
					}else{
						if(
							rooms[i].IsOpen
							&& rooms[i].PlayerCount < rooms[i].MaxPlayers
							&& mode_ == _mode
							&& stageName_ == _stageName
							&& version_ == App.ins.version
							&& !isTest_
						)
						{
							roomFound						= rooms[i];
							SceneControl.ins.stage				= SceneControl.ins.stageInfos.Find(x=>x.name == stageName_);
							SceneControl.ins.photonRoomName	= roomFound.Name;
							break;
						}
					}
				}

				if(roomFound != null){
					print(roomFound.name);
					break;
				}

				t--;

				yield return new WaitForSeconds(1);
			}
			if(roomFound == null){//못찾았을 때 전체 스테이지 중 원하는 조건에 맞는 것을 검색한다.
				if (_isRandomStage){
					// When no in-use stage has this mode, infos is empty and infos[0] throws; a
					// named stage with no match leaves stage null.
					var	infos	= SceneControl.ins.stageInfos.FindAll(x=>x.isUseInThisGame && x.mode == _mode);
					int	rnd		= Random.Range(0, infos.Count);
					var	stageInfo	= infos[rnd];
					SceneControl.ins.stage	= stageInfo;
				}else{
					var stageInfo = SceneControl.ins.stageInfos.Find(x => x.isUseInThisGame && x.mode == _mode && x.name == _stageName);
					SceneControl.ins.stage = stageInfo;
				}
			}

			print(highestVersionInServer);

			//	서버에 최신버전이 있으면 업데이트를 유장.
			if(highestVersionInServer> App.ins.version){
				SceneControl.ins.ToggleFadeScreen(false);
				SceneControl.ins.ToggleLodingUiMini(false, string.Empty);

				var	msg	= "Please Update new version. Press OK and proceed.\n(There are "+ PhotonNetwork.countOfPlayers + "players online.)";
				var	msgKo	= "최신버전이 있습니다. 확인을 누르면 업데이트 페이지로 연결합니다.\n(현재 " + PhotonNetwork.countOfPlayers + "명의 플레이어가 게임중입니다.)";
				Jui.ins.Show_popupOk(
					JLang.Get(msg, msgKo),
					()=>{
						Application.OpenURL(App.ins.marketUrl);
					});
			}else{
				//매칭이 돼도 해당 룸이 없어지고 다른 사람이 들어가는 문제가 있을 수 있으므로
				// 그 외에는 스테이지명만 넘겨준다.
				print(SceneControl.ins.stage.name+"/"+SceneControl.ins.stage.sceneName);
				// With control true and use false, ChangeScene turns the upper-center banner off
				// after the load.
				SceneControl.ins.ChangeScene(SceneControl.ins.stage.sceneName, true, false, TextAnchor.UpperRight, GADBannerSize.SMART_BANNER, 0);
			}
		}
	}
}
