/*
 * Plays an NPC's idle animation on a 0.13 s tick and, when message groups are set, posts them to
 * chat under its name at intervals.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

using static JLang;

public class PawnNpc : SerializedMonoBehaviour {
	[SerializeField] Data fullName;
	[SerializeField] string initAniName;
	[SerializeField] float interval = 10f;
	[SerializeField] ChatType chatType;
	[SerializeField] List<List<Data>> msgss;

	string fullNameStr;
	int lastRand;

	Animator anim;
	Actor actor;

	float t;

	protected void Awake() {
		actor = GetComponent<Actor>();
		anim = GetComponentInChildren<Animator>();
	}

	void Start() {
		if (anim) anim.Play(initAniName);
		if (actor != null) {
			fullName = actor.fullName;
		}
		fullNameStr = JLang.ToStr(fullName);

		// Without an Animator the Update tick is turned off, since it calls anim.
		if (anim == null) enabled = false;
		if (msgss != null && msgss.Count > 0) StartCoroutine("IEnum_updateChat");
	}

	public void ToggleEnable(bool _isOn) {
		enabled = _isOn;
	}

	void Update() {
		t += Time.deltaTime;
		if (t < 0.13f) return;
		t = 0;

		anim.Update(0.13f);
	}

	IEnumerator IEnum_updateChat() {
		yield return new WaitForSeconds(5 + Random.Range(0, 10f));

		var msgs = msgss[0];
		while (true) {
			if(msgss.Count > 1) {
				var rand = Random.Range(0, msgss.Count);
				// lastRand starts at 0, so with several groups the first pick skips group 0.
				while (rand == lastRand) {
					rand = Random.Range(0, msgss.Count);
					yield return null;
				}
				lastRand = rand;

				msgs = msgss[rand];
			}
			
			for(int i = 0; i < msgs.Count; ++i) {
				var msg = msgs[i].Get();
                ChatManager.ins.AddMsg(fullNameStr, msg, chatType);
				yield return new WaitForSeconds(msg.Length * 0.35f);
			}

			yield return new WaitForSeconds(interval + Random.Range(-1, 1f));
		}
	}
}
