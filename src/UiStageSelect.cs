/*
 * Runs a stage-select popup that lists stages as portal rows cloned from a template, clearing the
 * old rows on each open. Opened with a stage list, it polls Photon rooms each second to show room
 * and player counts per stage. Opening turns off UiControl's local input when present, and
 * ToggleOff turns it back on and stops the polling. The plain Toggle methods only show or hide the
 * popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Linq;


public class UiStageSelect : MonoBehaviour {
    public static UiStageSelect ins;
    public UnityEvent<Stage> e_onStageSelected;

    [HideInInspector] public bool isOn;
    [SerializeField] GameObject popupRoot;
    [SerializeField] Transform root_uiPortalLis;
    [SerializeField] UiPortalLi p_uiPortalLi;

    List<UiPortalLi> i_uiPortalLis;

	void Awake () {
        i_uiPortalLis = new List<UiPortalLi>();
        ins = this;
        popupRoot.gameObject.SetActive(false);
    }

    public void Toggle() {
        isOn = !isOn;
        popupRoot.SetActive(isOn);
    }

    public void Toggle(bool _isOn) {
        isOn = _isOn;
        popupRoot.SetActive(isOn);
    }
    
    public void ToggleOn(List<Stage> _stages) {
        if (UiControl.ins) {
            UiControl.ins.isUpdateLocalInput = false;
        }

        isOn = true;
        popupRoot.SetActive(true);
        // The template is active while cloning so the copies start active, then it is hidden again
        // so only the copies show.
        p_uiPortalLi.gameObject.SetActive(true);

        JMethod.DestroyAndClear(i_uiPortalLis);
        for (int i = 0; i < _stages.Count; i++) {
            UiPortalLi uiPortalLi = Instantiate(p_uiPortalLi);
            JMethod.AttachTo(uiPortalLi.gameObject, root_uiPortalLis, Vector3.zero, Vector3.zero, Vector3.one);
            uiPortalLi.UpdateUi(_stages[i], false);
            i_uiPortalLis.Add(uiPortalLi);
        }
        p_uiPortalLi.gameObject.SetActive(false);
        // Started by name so ToggleOff can stop it by the same name; only this overload polls
        // rooms, ToggleOn(Portal) does not.
        StartCoroutine("IEnum_checkRooms");
    }

    public void ToggleOn(Portal _portal) {
        if (UiControl.ins) {
            UiControl.ins.isUpdateLocalInput = false;
        }
        isOn = true;
        popupRoot.SetActive(true);

        p_uiPortalLi.gameObject.SetActive(true);
        JMethod.DestroyAndClear(i_uiPortalLis);
        for (int i = 0; i < _portal.stages.Count; i++) {
            UiPortalLi uiPortalLi = Instantiate(p_uiPortalLi);
            JMethod.AttachTo(uiPortalLi.gameObject, root_uiPortalLis, Vector3.zero, Vector3.zero, Vector3.one);
            uiPortalLi.UpdateUi(_portal.stages[i], false);
            i_uiPortalLis.Add(uiPortalLi);
        }
        p_uiPortalLi.gameObject.SetActive(false);
    }

    public void ToggleOff() {
        isOn = false;
        popupRoot.SetActive(false);
        if (UiControl.ins) {
            UiControl.ins.isUpdateLocalInput = true;
        }
        StopCoroutine("IEnum_checkRooms");
    }

    IEnumerator IEnum_checkRooms() {
        while (true) {
            List<RoomInfo> allRoomInfos = PhotonNetwork.GetRoomList().ToList();
            for (int i = 0; i < i_uiPortalLis.Count; i++) {
                // A room counts for a row when its "stage" custom property equals the row's stage
                // name. Two matching rooms holding 3 and 2 players give 2 rooms and 5 players; no
                // match gives 0 and 0.
                List<RoomInfo> allRoomInfos_matchStage = allRoomInfos.FindAll(x=>(string)x.CustomProperties["stage"] == i_uiPortalLis[i].stage.name);
                int cnt_players = 0;
                if(allRoomInfos_matchStage.Count > 0) {
                    for (int k = 0; k < allRoomInfos_matchStage.Count; k++) {
                        cnt_players += allRoomInfos_matchStage[k].PlayerCount;        
                    }
                }
                i_uiPortalLis[i].UpdateRoomAndPlayerCnt(allRoomInfos_matchStage.Count,cnt_players);
            }
            // Loops until stopped, refreshing every row once per second.
            yield return new WaitForSeconds(1f);
        }
    }

    public void OnClick_close() {
        ToggleOff();
    }
}
