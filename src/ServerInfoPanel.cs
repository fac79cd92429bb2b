using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class ServerInfoPanel: MonoBehaviour {
    public Text txt_info;
	// Use this for initialization
	void Start () {
        // Started by name, so the coroutine name must match this string.
        StartCoroutine("IEnum_update");
	}
	IEnumerator IEnum_update () {

		// JLang.Get takes its two texts in the opposite order from the other calls here.
		var title = JLang.Get("접속현황 >>", "Status >>");
		while (true) {
			if (PhotonNetwork.insideLobby) {
				var sum = JLang.Get("총 접속자수 : ", "Player in Server : ") + PhotonNetwork.countOfPlayers;
				var playing = JLang.Get("게임중 플레이어 : ", "Player on Gaming : ") + PhotonNetwork.countOfPlayersInRooms;
				var serverLoc = "Sever : " + PhotonHandler.BestRegionCodeInPreferences.ToString();
				txt_info.text = title + "\n" + sum + "\n" + playing + "\n" + serverLoc;
			} else {
				txt_info.text = title + "\n" + JLang.Get("접속중지", "Disconnected");
			}
			// Population numbers refresh every 2 seconds for as long as this component is alive.
			yield return new WaitForSeconds(2);
		}
	}

    public void Toggle_changeServer(bool isOn) {
        PhotonNetwork.OverrideBestCloudServer(CloudRegionCode.us);
    }

}
