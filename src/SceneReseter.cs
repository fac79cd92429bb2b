/*
 * Spreads the configured items at random over the scene containers flagged isResetBySceneSetter,
 * whose old contents are cleared first. Each item is handed out in stacks of at most
 * quantityDivide, each stack going to a random container, until every configured quantity is used
 * up.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class SceneReseter : MonoBehaviour {
    public static SceneReseter ins;

    [SerializeField] List<ThingInfo> thingInfos;

    List<ThingInfo> thingInfos_ = new List<ThingInfo>();

    void Awake() {
        ins = this;
    }

    public void ImplantThingsToContainers() {
        for (int i = 0; i < thingInfos.Count; i++) {
            ThingInfo ti = thingInfos[i];
            // Copies are used because quantity is decremented below, leaving the serialized
            // thingInfos intact for the next reset.
            ThingInfo ti_ = new ThingInfo();
            ti_.thing = ti.thing;
            ti_.lv = ti.lv;
            ti_.quantity = ti.quantity;
            ti_.quantityDivide = ti.quantityDivide;
            thingInfos_.Add(ti_);
        }

        List<Container> containers = new List<Container>();
        for (int i = 0; i < SceneBase.ins.sceneActors.Count; i++) {
            if (SceneBase.ins.sceneActors[i] is Container) {
                Container c = (Container)SceneBase.ins.sceneActors[i];
                if (c.isResetBySceneSetter) {
                    c.thingSs.Clear();
                    containers.Add(c);
                }
            }
        }
        while (thingInfos_.Count > 0) {
            Container c = containers[Random.Range(0, containers.Count)];
            if (thingInfos_.Count > 0) {
                int idx = Random.Range(0, thingInfos_.Count);
                ThingInfo ti = thingInfos_[idx];
                // E.g. quantity 25 with quantityDivide 10 yields stacks of 10, 10 and 5.
                int quantity = Mathf.Min(ti.quantity, ti.quantityDivide);
                SlotItemS s = ti.thing.s.Duplicate();
                s.l = ti.lv;
                ActorStatic.SetQuantity(s, quantity);
                c.AddSiS(s);
                if (ti.quantity > quantity) {
                    ti.quantity -= quantity;
                } else {
                    thingInfos_.Remove(ti);
                }
            }
        }
        // Empties the working list before the next call.
        thingInfos_.Clear();
    }
}
