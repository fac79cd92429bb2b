using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

public class Portal : Interactable {
    public List<Stage> stages;

    public Transform entrance;
    public Transform exit;

    public override void OnInteract(Controllable _ctrl) {

        // A single stage has nothing to choose from, so the selection UI is shown only for
        // multiple stages.
        if (stages.Count == 1) {
            if (PhotonNetwork.inRoom) {
            } else {
                print("게임룸 안이 아님...");
            }
        } else {
            UiStageSelect.ins.ToggleOn(this);
        }
    }
}
