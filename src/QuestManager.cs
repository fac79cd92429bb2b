using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sits on the stage object. Offers the stage's quests, follows the current step of the quest in
/// questS (stepIdx, stepDataIdx, counters in cnts), moves it on when the step's goal is met and
/// opens the completion popup after the last step.
/// </summary>
public class QuestManager : MonoBehaviour {
	public static QuestManager ins;

	[System.NonSerialized]	public QuestS	questS;		// null until a quest starts or a saved one resumes
	[HideInInspector]	public Interactable	questCaster;
	[HideInInspector]	public Interaction	questInteraction;

	Stage			stage;
	Pawn			questPawn;
	bool			isQuestsRegisted;
	Coroutine		cor_check;
	Interactable	stepTarget;			// TalkTo/SendTo target carrying the step's own interaction
	Interaction		stepInteraction;
	Offer			pendingOffer;		// last offer opened, removed from its caster once the quest starts
	Interactable	offerCaster;

	/// <summary>
	/// Quest offer on an NPC; opening it makes that NPC the caster UiQuest swaps on accept.
	/// </summary>
	class Offer : Interaction.Quest {
		public Offer (global::Quest _quest, bool _isIng, UiMark _uiMark) : base(_quest, 0, 0, _isIng, _uiMark) { }

		public override void Start (Interactable _interactable, Controllable _ctrl) {
			if (!isIng) {
				// UiQuest reads uiMark of the caster's offer, so without a mark the caster is left
				// for BeginStep to clean up.
				ins.questCaster = uiMark != null ? _interactable : null;
				ins.questInteraction = this;
				ins.pendingOffer = this;
				ins.offerCaster = _interactable;
			}
			base.Start(_interactable, _ctrl);
		}
	}

	void Awake () {
		ins = this;
		stage = GetComponent<Stage>();
	}

	#region regist
	/// <summary>
	/// Called each time the local controllable spawns. The first call gives every quest's NPC its
	/// offer (or the in-progress talk), resumes a saved quest in progress and offers the stage
	/// quest; later calls only follow the new pawn.
	/// </summary>
	public void CheckQuest () {
		if (GameManager.ins == null) { return; }
		Pawn pawn_ = GameManager.ins.localCtrl as Pawn;
		if (pawn_ == null) { return; }
		questPawn = pawn_;

		if (isQuestsRegisted) { return; }
		isQuestsRegisted = true;

		if (stage == null) { stage = GetComponent<Stage>(); }
		if (stage == null) { stage = Stage.ins; }
		if (pawn_.s.questSs == null) { pawn_.s.questSs = new List<QuestS>(); }

		var quests_ = FindObjectsOfType<Quest>();
		for (int i = 0; i < quests_.Length; i++) {
			var quest_ = quests_[i];
			// every saved quest of this stage gets its definition back (p is not saved; the journal reads it)
			var saved_ = pawn_.s.questSs.Find(x => x.id == quest_.id);
			if (saved_ != null) { saved_.p = quest_; }
			if (stage != null && quest_ == stage.stageQuest) { continue; }
			if (string.IsNullOrEmpty(quest_.info.casterName)) { continue; }

			Interactable caster_ = stage != null ? stage.interactables.Find(x => x.name == quest_.info.casterName) : null;
			if (caster_ == null) {
				Debug.Log("QuestManager : no caster " + quest_.info.casterName);
				continue;
			}

			var questS_ = pawn_.s.questSs.Find(x => x.id == quest_.id);
			if (questS_ != null && questS_.isCompleted) { continue; }
			bool isIng_ = questS_ != null;

			var uiMark_ = AddMark(caster_, isIng_ ? UiMark.Type.QuestStarted : UiMark.Type.Quest);
			if (caster_.interactions == null) { caster_.interactions = new List<Interaction>(); }
			caster_.interactions.Add(new Offer(quest_, isIng_, uiMark_));

			// The first saved quest in progress is resumed where it stopped.
			if (isIng_ && questS == null) {
				questS_.p = quest_;
				if (questS_.cnts == null) { questS_.cnts = new Dictionary<string, int>(); }
				questS = questS_;
				UiQuest.ins.Show_questState(quest_, questS_.stepIdx, questS_.stepDataIdx, pawn_);
			}
		}

		if (stage != null && stage.stageQuest != null) {
			questCaster = null;
			questInteraction = null;
			UiQuest.ins.ShowQuestPopup(UiQuest.QuestPopupMode.Receive, null, pawn_, stage.stageQuest);
		}
	}

	UiMark AddMark (Interactable _caster, UiMark.Type _type) {
		if (UiMarkManager.ins == null) { return null; }
		var markCtrl_ = _caster.GetComponentInChildren<UiMarkController>();
		if (markCtrl_ == null) { markCtrl_ = _caster.GetComponentInParent<UiMarkController>(); }
		if (markCtrl_ == null) {
			markCtrl_ = _caster.gameObject.AddComponent<UiMarkController>();
			markCtrl_.type = _type;
			markCtrl_.displayedName = _caster.name;
		}
		return UiMarkManager.ins.AddUiMark(markCtrl_, _type, false);
	}
	#endregion

	#region start check
	public void StartCheckQuestMoveTo (QuestStep.MoveTo _step, Pawn _pawn) {
		if (!BeginStep(_pawn)) { return; }
		cor_check = StartCoroutine(IEnum_checkMoveTo(_step));
	}

	public void StartCheckQuestTalkTo (QuestStep.TalkTo _step, Interactable _actor, Pawn _pawn) {
		if (!BeginStep(_pawn)) { return; }
		if (_actor == null) {
			Debug.Log("QuestManager : talk target not found");
			return;
		}
		var data_ = _step.datas[questS.stepDataIdx];
		var talk_ = new Interaction.Talk();
		talk_.dials = data_.dials != null ? data_.dials : new List<JLang.LongData>();
		talk_.overridedTitle = new JLang.Data("Talk (quest)", "대화하기 (퀘스트)");
		talk_.actOnCoplete = () => {
			RemoveStepInteraction();
			questS.stepDataIdx++;
			if (questS.stepDataIdx < _step.datas.Count) {
				SaveProgress();
				UiQuest.ins.Show_questState(questS.p, questS.stepIdx, questS.stepDataIdx, questPawn);
			} else {
				CompleteStep();
			}
		};
		AddStepInteraction(_actor, talk_);
	}

	public void StartCheckQuestGather (QuestStep.Gather _step, Pawn _pawn) {
		if (!BeginStep(_pawn)) { return; }
		// What the pawn already carries of each thing counts from the step's start.
		for (int i = 0; i < _step.datas.Count; i++) {
			int have_ = 0;
			foreach (var siS_ in FindCarried(_step.datas[i].thing, _step.datas[i].minLv)) { have_ += siS_.GetQuantity(); }
			questS.cnts[CntKey(i)] = Mathf.Max(GetCnt(i), have_);
		}
		if (IsCntsDone(_step.datas.Count, i => _step.datas[i].targetCnt)) {
			cor_check = StartCoroutine(IEnum_completeNextFrame());
		}
	}

	public void StartCheckQuestKill (QuestStep.Kill _step, Pawn _pawn) {
		if (!BeginStep(_pawn)) { return; }
		if (IsCntsDone(_step.datas.Count, i => _step.datas[i].targetCnt)) {
			cor_check = StartCoroutine(IEnum_completeNextFrame());
		}
	}

	/// <summary>
	/// The target gets a deliver entry; using it hands over targetCnt of the thing (at least minLv)
	/// from the pawn's inventory and completes the step, or says how many are missing.
	/// </summary>
	public void StartCheckQuestSendTo (Quest _quest, QuestStep.SendTo _step, Interactable _target, Pawn _pawn) {
		if (!BeginStep(_pawn)) { return; }
		if (_target == null) {
			Debug.Log("QuestManager : send target not found");
			return;
		}
		Quest quest_ = _quest != null ? _quest : questS.p;
		var data_ = _step.datas[0];
		var send_ = new Interaction.Talk();
		send_.dials = new List<JLang.LongData>();
		send_.overridedTitle = new JLang.Data("Deliver (" + quest_.info.title.en + ")", "전달하기 (" + quest_.info.title.ko + ")");
		send_.actOnCoplete = () => {
			var siSs_ = questPawn.GetSiSs();
			var matches_ = FindCarried(data_.thing, data_.minLv);
			int have_ = 0;
			for (int i = 0; i < matches_.Count; i++) {
				have_ += matches_[i].GetQuantity();
			}
			if (have_ < data_.targetCnt) {
				Jui.ins.ShowToast(Jui.Type.Error, JLang.Get(
					"Not enough items. (" + have_ + "/" + data_.targetCnt + ")",
					"아이템이 부족합니다. (" + have_ + "/" + data_.targetCnt + ")"), 2f);
				return;
			}
			int left_ = data_.targetCnt;
			for (int i = 0; i < matches_.Count && left_ > 0; i++) {
				int take_ = Mathf.Min(left_, matches_[i].GetQuantity());
				matches_[i].ChangeQuantity(-take_);
				left_ -= take_;
				if (matches_[i].GetQuantity() <= 0) { siSs_.Remove(matches_[i]); }
			}
			RemoveStepInteraction();
			CompleteStep();
		};
		AddStepInteraction(_target, send_);
	}

	/// <summary>
	/// Common start of every step: follows the pawn, drops the last step's check and interaction
	/// and takes a quest offer that UiQuest did not swap off its caster.
	/// </summary>
	bool BeginStep (Pawn _pawn) {
		if (_pawn != null) { questPawn = _pawn; }
		StopCheck();
		RemoveStepInteraction();
		if (questS == null || questS.p == null) {
			Debug.Log("QuestManager : no quest in progress");
			return false;
		}
		if (questS.cnts == null) { questS.cnts = new Dictionary<string, int>(); }

		if (pendingOffer != null && pendingOffer.quest == questS.p && offerCaster != null
			&& offerCaster.interactions.Contains(pendingOffer)) {
			offerCaster.interactions.Remove(pendingOffer);
			if (pendingOffer.uiMark) { Destroy(pendingOffer.uiMark.gameObject); }
			var talk_ = new Interaction.Talk();
			talk_.dials = questS.p.info.dials_onIng != null ? questS.p.info.dials_onIng : new List<JLang.LongData>();
			talk_.overridedTitle = new JLang.Data("Quest in progress", "퀘스트 진행중");
			offerCaster.interactions.Add(talk_);
		}
		pendingOffer = null;
		return true;
	}

	void StopCheck () {
		if (cor_check != null) {
			StopCoroutine(cor_check);
			cor_check = null;
		}
	}

	void AddStepInteraction (Interactable _target, Interaction _interaction) {
		if (_target.interactions == null) { _target.interactions = new List<Interaction>(); }
		_target.interactions.Add(_interaction);
		stepTarget = _target;
		stepInteraction = _interaction;
	}

	void RemoveStepInteraction () {
		if (stepTarget != null && stepTarget.interactions != null) {
			stepTarget.interactions.Remove(stepInteraction);
		}
		stepTarget = null;
		stepInteraction = null;
	}
	#endregion

	#region checks
	IEnumerator IEnum_checkMoveTo (QuestStep.MoveTo _step) {
		// Starts a frame later so a goal met at once never completes inside StartCoroutine.
		yield return null;
		while (questS != null && _step.datas != null && questS.stepDataIdx < _step.datas.Count) {
			var data_ = _step.datas[questS.stepDataIdx];
			if (questPawn != null && data_.tr != null
				&& (data_.tr.position - questPawn.tr.position).magnitude <= data_.radius) {
				questS.stepDataIdx++;
				if (questS.stepDataIdx < _step.datas.Count) {
					UiQuest.ins.Update_questState(JLang.Get(
						"Move to the next objective. (" + questS.stepDataIdx + "/" + _step.datas.Count + ")",
						"다음 목적지로 이동하세요. (" + questS.stepDataIdx + "/" + _step.datas.Count + ")"));
				}
				continue;
			}
			yield return new WaitForSeconds(0.2f);
		}
		cor_check = null;
		if (questS != null) { CompleteStep(); }
	}

	IEnumerator IEnum_completeNextFrame () {
		yield return null;
		cor_check = null;
		CompleteStep();
	}

	public void OnThingGathered (SlotItemS _siS, int _quantity, Controllable _ctrl) {
		if (!IsStepActive() || _siS == null || _ctrl == null || _ctrl != questPawn) { return; }
		// Transaction reports both sides; only the side now holding the entry gathered it.
		var siSs_ = _ctrl.GetSiSs();
		if (siSs_ == null || !siSs_.Contains(_siS)) { return; }

		var step_ = questS.p.steps[questS.stepIdx] as QuestStep.Gather;
		if (step_ == null) { return; }
		bool isCounted_ = false;
		for (int i = 0; i < step_.datas.Count; i++) {
			var data_ = step_.datas[i];
			if (IsSameThing(_siS.path, data_.thing) && _siS.l >= data_.minLv) {
				AddCnt(i, _quantity);
				isCounted_ = true;
			}
		}
		if (!isCounted_) { return; }

		UiQuest.ins.Update_questState(GetGatherDescription(questPawn));
		if (IsCntsDone(step_.datas.Count, i => step_.datas[i].targetCnt)) {
			CompleteStep();
		} else {
			SaveProgress();
		}
	}

	public void OnActorKilled (Actor _actor, Controllable _killer) {
		if (!IsStepActive() || _actor == null || _killer == null || _killer != questPawn) { return; }

		var step_ = questS.p.steps[questS.stepIdx] as QuestStep.Kill;
		if (step_ == null) { return; }
		bool isCounted_ = false;
		for (int i = 0; i < step_.datas.Count; i++) {
			var data_ = step_.datas[i];
			if (!IsSameActor(_actor, data_.actor)) { continue; }
			if (_actor is Pawn && ((Pawn)_actor).s != null && ((Pawn)_actor).s.l < data_.minLv) { continue; }
			AddCnt(i, 1);
			isCounted_ = true;
		}
		if (!isCounted_) { return; }

		UiQuest.ins.Update_questState(GetKillDescription(questPawn));
		if (IsCntsDone(step_.datas.Count, i => step_.datas[i].targetCnt)) {
			CompleteStep();
		} else {
			SaveProgress();
		}
	}

	bool IsStepActive () {
		return questS != null && !questS.isCompleted && questS.p != null
			&& questS.stepIdx < questS.p.steps.Count;
	}

	string CntKey (int _dataIdx) {
		return questS.stepIdx + "_" + _dataIdx;
	}

	int GetCnt (int _dataIdx) {
		int cnt_;
		if (questS.cnts != null && questS.cnts.TryGetValue(CntKey(_dataIdx), out cnt_)) { return cnt_; }
		return 0;
	}

	void AddCnt (int _dataIdx, int _add) {
		if (questS.cnts == null) { questS.cnts = new Dictionary<string, int>(); }
		questS.cnts[CntKey(_dataIdx)] = GetCnt(_dataIdx) + _add;
	}

	bool IsCntsDone (int _cnt, System.Func<int, int> _targetOf) {
		for (int i = 0; i < _cnt; i++) {
			if (GetCnt(i) < _targetOf(i)) { return false; }
		}
		return true;
	}

	// the quest pawn's entries of the thing, at least minLv
	List<SlotItemS> FindCarried (Thing _thing, int _minLv) {
		return questPawn.GetSiSs().FindAll(x => IsSameThing(x.path, _thing) && x.l >= _minLv);
	}

	static bool IsSameThing (string _path, Thing _thing) {
		if (_thing == null || string.IsNullOrEmpty(_path)) { return false; }
		if (_thing.s != null && _thing.s.path == _path) { return true; }
		return _thing.path == _path;
	}

	static bool IsSameActor (Actor _a, Actor _ref) {
		if (_ref == null) { return false; }
		if (!string.IsNullOrEmpty(_ref.path) && _a.path == _ref.path) { return true; }
		return _a.name.Replace("(Clone)", string.Empty).Trim() == _ref.name;
	}
	#endregion

	#region descriptions
	/// <summary>
	/// One line per thing of the current Gather step, e.g. "Herb 3/5"; empty when the current step
	/// is not a Gather step.
	/// </summary>
	public string GetGatherDescription (Pawn _pawn) {
		if (!IsStepActive()) { return string.Empty; }
		var step_ = questS.p.steps[questS.stepIdx] as QuestStep.Gather;
		if (step_ == null) { return string.Empty; }
		string str_ = string.Empty;
		for (int i = 0; i < step_.datas.Count; i++) {
			var data_ = step_.datas[i];
			if (i != 0) { str_ += "\n"; }
			str_ += JLang.ToStr(data_.thing.fullName) + " " + Mathf.Min(GetCnt(i), data_.targetCnt) + "/" + data_.targetCnt;
		}
		return str_;
	}

	public string GetKillDescription (Pawn _pawn) {
		if (!IsStepActive()) { return string.Empty; }
		var step_ = questS.p.steps[questS.stepIdx] as QuestStep.Kill;
		if (step_ == null) { return string.Empty; }
		string str_ = string.Empty;
		for (int i = 0; i < step_.datas.Count; i++) {
			var data_ = step_.datas[i];
			if (i != 0) { str_ += "\n"; }
			str_ += JLang.ToStr(data_.actor.fullName) + " " + Mathf.Min(GetCnt(i), data_.targetCnt) + "/" + data_.targetCnt;
		}
		return str_;
	}
	#endregion

	#region progress
	/// <summary>
	/// Moves to the next step and shows it, or after the last step marks the quest completed and
	/// opens UiQuest's completion popup, which grants the reward.
	/// </summary>
	void CompleteStep () {
		StopCheck();
		RemoveStepInteraction();
		var quest_ = questS.p;

		questS.stepIdx++;
		questS.stepDataIdx = 0;

		if (questS.stepIdx < quest_.steps.Count) {
			SaveProgress();
			UiQuest.ins.Show_questState(quest_, questS.stepIdx, 0, questPawn);
		} else {
			questS.isCompleted = true;
			questS.clearCnt++;
			// A stage quest's clear time goes to GameManager.records.
			if (quest_.isStageQuest) {
				GameManager.ins.pView.RPC("Rpc_registRecord", PhotonNetwork.masterClient, Newtonsoft.Json.JsonConvert.SerializeObject(
					new GameManager.Record { ownerPId = questPawn.pView.viewID, record = GameManager.ins.photonT }));
			}
			UiQuest.ins.ShowQuestPopup(UiQuest.QuestPopupMode.Complete, questInteraction as Interaction.Quest, questPawn, quest_);
		}
	}

	void SaveProgress () {
		if (!questS.p.isStageQuest) {
			User.ins.SaveAllAndSync();
		}
	}
	#endregion
}
