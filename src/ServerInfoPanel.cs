/*
 * Refreshes a status label every 2 s with lobby player counts and the preferred region, or a
 * disconnected line when outside the lobby.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class ServerInfoPanel: MonoBehaviour {
    public Text txt_info;
	// Use this for initialization
	void Start () {
        // The loop never ends on its own; it runs until the GameObject is disabled or destroyed.
        StartCoroutine("IEnum_update");
	}
	IEnumerator IEnum_update () {

		var title = JLang.Get("Status >>", "접속현황 >>");
		while (true) {
			if (PhotonNetwork.insideLobby) {
				var sum = JLang.Get("Player in Server : ", "총 접속자수 : ") + PhotonNetwork.countOfPlayers;
				var playing = JLang.Get("Player on Gaming : ", "게임중 플레이어 : ") + PhotonNetwork.countOfPlayersInRooms;
				var serverLoc = "Sever : " + PhotonHandler.BestRegionCodeInPreferences.ToString();
				txt_info.text = title + "\n" + sum + "\n" + playing + "\n" + serverLoc;
			} else {
				txt_info.text = title + "\n" + JLang.Get("Disconnected", "접속중지");
			}
			yield return new WaitForSeconds(2);
		}
	}

    public void Toggle_changeServer(bool isOn) {
        // Overrides the server to the us region whatever the toggle value.
        PhotonNetwork.OverrideBestCloudServer(CloudRegionCode.us);
    }

}
