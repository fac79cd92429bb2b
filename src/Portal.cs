using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

public class Portal : Interactable {
    public List<Stage> stages;

    public Transform entrance;
    public Transform exit;

    public override void OnInteract(Controllable _ctrl) {

        // A single stage has nothing to choose from: it is entered as choosing it in the
        // selection UI would, and the selection UI is shown only for multiple stages.
        if (stages.Count == 1) {
            UiStageSelect.ins.e_onStageSelected.Invoke(stages[0]);
        } else {
            UiStageSelect.ins.ToggleOn(this);
        }
    }
}
