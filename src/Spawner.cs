/*
 * Keeps a target number of actors alive for each spawn info, spawning replacements at free roots.
 * A coroutine started by Init loops once a second, but only the master client acts: it drops
 * destroyed actors from each list and, when one is short, tries the roots in random order and
 * spawns at the first with nothing on layers 8 or 21 within 3 units. After each spawn the whole
 * setting goes as JSON to the other clients, which replace theirs with it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Spawner : MonoBehaviour
{
    [System.Serializable]
    public class SpawnInfo {
        public Actor actor;
        public List<Actor> actors;
        public int minLv;
        public int maxLv;
        public float minCon; //around 0 ~ 1 -> 100% ~ 0%
        public float maxCon;
        public int targetCnt;
        public Transform[] roots;
        public float spawnFactor = 1;
    }
    [System.Serializable]
    public class S {
        public SpawnInfo[] spawnInfos;
    }
    public S s;
    PhotonView pView;

    void Awake() {
        pView = GetComponent<PhotonView>();
        Init(s);
    }

    public void Init(S _s) {
        s = _s;
        StartCoroutine("IEnum_update");
    }

    IEnumerator IEnum_update() {
        while(true) {
            if (PhotonNetwork.isMasterClient) {
                for (int i = 0; i < s.spawnInfos.Length; i++) {
                    SpawnInfo info = s.spawnInfos[i];
                    for (int j = 0; j < info.actors.Count; j++) {
                        // Destroyed Unity objects compare equal to null; j-- keeps the next entry
                        // from being skipped.
                        if (info.actors[j] == null) {
                            info.actors.RemoveAt(j);
                            j--;
                        }
                    }
                    if (info.actors.Count < info.targetCnt) {
                        // Indices of roots not yet tried, so each root is tried at most once per
                        // pass.
                        List<int> rands = new List<int>();
                        for (int j = 0; j < info.roots.Length; j++) {
                            rands.Add(j);
                        }
                        Transform r = null;
                        while (rands.Count > 0) {
                            int rand = rands[Random.Range(0, rands.Count)];
                            r = info.roots[rand];
                            if (!Physics.CheckSphere(r.position, 3f, (1 << 8) | (1 << 21))) {
                                // The root's rotation is applied on top of the prefab's own; the
                                // minLv..maxLv and minCon..maxCon ranges are passed through.
                                Actor ins_ = info.actor.Instantiate(r.position, r.rotation * info.actor.transform.rotation, info.minLv, info.maxLv, info.minCon, info.maxCon);
                                info.actors.Add(ins_);
                                // The spawn infos, with the new actor, are sent to the other clients
                                // so a new master can continue from the same state.
                                pView.RPC("Rpc_syncSpawnInfos", PhotonTargets.Others, JsonUtility.ToJson(s));
                                // At most one actor per info is spawned per pass.
                                break;
                            } else {
                                rands.Remove(rand);
                                // A blocked root costs a one-second wait before the next is tried;
                                // if all are blocked, nothing spawns this pass.
                                yield return new WaitForSeconds(1f);
                            }
                        }
                    }
                }
            }
            yield return new WaitForSeconds(1f);
        }
    }

    [PunRPC]
    void Rpc_syncSpawnInfos(string data) {
        print(data);
        s = JsonUtility.FromJson<S>(data);
    }
}
