using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A side objective of the stage (Stage.miniQuests). OnRegist runs when the local player spawns,
/// OnUpdate when its tracked state changes, OnFail when it is lost.
/// </summary>
[Serializable]
public class MiniQuest {
	[HideInInspector] public bool isFailed;

	public virtual void OnRegist() {
		isFailed = false;
	}

	public virtual void OnUpdate() {
	}

	public virtual void OnFail() {
		isFailed = true;
	}

	/// <summary>
	/// Keep at least one relic of the faction alive. Tracks Stage.relics[faction tag], tells the
	/// player when one falls, and fails once none is left; relics healed again (a new round) make it
	/// active again.
	/// </summary>
	[Serializable]
	public class ProtectRelic : MiniQuest {
		public Faction faction = Faction.A;

		[NonSerialized] List<Relic> relics;
		[NonSerialized] int aliveCnt;

		public override void OnRegist() {
			base.OnRegist();
			FindRelics();
			aliveCnt = CountAlive();

			Jui.ins.ShowToast(Jui.Type.Notice, JLang.Get(
				"Protect the relics. (" + aliveCnt + "/" + relics.Count + ")",
				"유물을 지키세요. (" + aliveCnt + "/" + relics.Count + ")"), 3f);
		}

		public override void OnUpdate() {
			if (relics == null) {
				FindRelics();
				aliveCnt = relics.Count;
			}

			int cnt_ = CountAlive();
			if (cnt_ < aliveCnt && cnt_ > 0) {
				Jui.ins.ShowToast(Jui.Type.Error, JLang.Get(
					"A relic was destroyed. (" + cnt_ + "/" + relics.Count + " left)",
					"유물이 파괴되었습니다. (" + cnt_ + "/" + relics.Count + " 남음)"), 3f);
			}
			if (cnt_ > 0 && isFailed) isFailed = false;
			aliveCnt = cnt_;

			if (cnt_ <= 0 && !isFailed) OnFail();
		}

		public override void OnFail() {
			// GameManager also calls this after OnUpdate has already failed the quest.
			if (isFailed) return;
			base.OnFail();

			Jui.ins.ShowToast(Jui.Type.Error, JLang.Get(
				"All relics destroyed. Mission failed.",
				"모든 유물이 파괴되었습니다. 임무 실패."), 3f);
		}

		void FindRelics() {
			string tag_ = faction.ToString();
			if (Stage.ins.relics == null || !Stage.ins.relics.TryGetValue(tag_, out relics)) {
				relics = new List<Relic>();
			}
		}

		int CountAlive() {
			int cnt_ = 0;
			for (int i = 0; i < relics.Count; i++) {
				if (relics[i] && relics[i].hp.c > 0f) cnt_++;
			}
			return cnt_;
		}
	}
}
