/*
 * Drives the quest UI: an animated step banner, a popup for receiving or completing a quest, and a
 * list of the pawn's quests. ShowQuestPopup stores the mode, receiver, interaction and quest in
 * fields that OnClick_recieveQuest later reads, so the popup must be shown before its button is
 * clicked. Accepting a quest creates or resets the pawn's QuestS, swaps the giver's interaction,
 * and 0.3s later calls Show_questState for step 0. Show_questState starts a QuestManager check
 * that matches the step type, then plays IEnum_showStepIntro and, for some steps, the step dialog.
 * In Complete mode the rewards are granted when the popup opens, not when it is clicked.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class UiQuest : MonoBehaviour {
	/// <summary>
	/// Set in Awake, so the last UiQuest to wake is the one other code reaches.
	/// </summary>
	public static UiQuest ins;

	#region 내부클래스
	/// <summary>
	/// Groups the inspector references for the popup, reward icons and step banner.
	/// </summary>
	[Serializable]
	public class R {
		// 퀘스트 수령 팝업 및 보상 관련
		public RectTransform rtr_questReceivePopup;
		public Text txt_questTitle;
		public Text txt_questDescription;
		public Transform root_rewards;

		// 퀘스트 상태
		public Transform root_questInfo;

		// 퀘스트 스탭
		public Image img_stepBg;
		public Text txt_stepTitle;
		public Text txt_stepDescription;


		public Button btn_questRecieveCancel;


        public CanvasGroup cg_questInfo;


        // 보상 UI들 
        public Transform iconTr_gold;
		public Transform iconTr_exp;
		/// <summary>
		/// Fixed reward slots; rewards past the slot count get no icon.
		/// </summary>
		public Transform[] iconTr_things;
    }
	#endregion
	
	[SerializeField] R r;
	[SerializeField] GameObject p_uiQuestLi;
	[SerializeField] Transform uiQuestLiRoot;

	/// <summary>
	/// Rows built by SetUiQuestLis, destroyed at the start of its next call.
	/// </summary>
	private List<GameObject> i_uiQuestLis = new List<GameObject>();
	
	// 퀘스트 수령/완료 팝업멤버들
	Quest quest;		// 수령팝업, 완료팝업 모두가 공통으로 가지는 퀘스트 데이터
	/// <summary>
	/// Set by ShowQuestPopup and used by OnClick_recieveQuest to store quest progress and rewards.
	/// </summary>
	Pawn questReceiver;	
	Interaction.Quest interactionQuest;
	QuestPopupMode questPopupMode;
	/// <summary>
	/// Chooses which branch ShowQuestPopup and OnClick_recieveQuest take.
	/// </summary>
	public enum QuestPopupMode {
		Receive,
		Complete,
	}

	/// <summary>
	/// Both panels start hidden until a quest popup or step banner is shown.
	/// </summary>
	void Awake(){
		r.rtr_questReceivePopup.gameObject.SetActive(false);
		r.root_questInfo.gameObject.SetActive(false);
		ins = this;
	}


    /// <summary>
    /// Uses the same layout as IEnum_showStepIntro, but only with tweens: a 0.3s fade-in, then
    /// after a 2s delay a 0.7s shrink to the corner. It never hides the background object and runs
    /// no callback.
    /// </summary>
    public void Show_minQuestUi(string _title, string _msg)
    {
		RectTransform rtr = r.img_stepBg.GetComponent<RectTransform>();
		RectTransform titleTr = r.txt_stepTitle.GetComponent<RectTransform>();

		// Panel start and end positions; the title sits at offset (25,-25) from the panel at the
		// start and (3,-3) at the end.
		Vector2 refPosStart = new Vector2(-290, 75);
		Vector2 refPosEnd = new Vector2(-455, 255);

		r.root_questInfo.gameObject.SetActive(true);
		
		rtr.anchoredPosition = refPosStart;
		titleTr.anchoredPosition = refPosStart+ new Vector2(25, -25);

		titleTr.sizeDelta = new Vector2(655, 50);
		rtr.sizeDelta = new Vector2(700, 300);
		r.txt_stepDescription.fontSize = 33;

		// Alpha is reset to 0 so the fade-in starts from invisible even if a banner was already
		// showing.
		r.cg_questInfo.alpha = 0;

		r.img_stepBg.canvasRenderer.SetAlpha(1);

		r.txt_stepTitle.text = _title;
		r.txt_stepDescription.text = _msg;

		LeanTween.value(r.cg_questInfo.gameObject, t =>
		{
			r.cg_questInfo.alpha = t;
		}, 0,1,0.3f).setEase(LeanTweenType.easeOutCubic);

		LeanTween.value(gameObject, t =>
		{
			rtr.anchoredPosition = Vector2.Lerp(refPosStart, refPosEnd, t);
			titleTr.anchoredPosition = Vector2.Lerp(refPosStart + new Vector2(25, -25), refPosEnd+ new Vector2(3, -3), t);
			rtr.sizeDelta = Vector2.Lerp(new Vector2(700, 300), new Vector2(230, 90), t);
			titleTr.sizeDelta = Vector2.Lerp(new Vector2(655, 50), new Vector2(220,23) , t);
			// Font goes from 33 to 18; at t=0.5 Lerp gives 25.5, which RoundToInt turns into 26.
			r.txt_stepDescription.fontSize = Mathf.RoundToInt(Mathf.Lerp(33, 18, t));

			r.img_stepBg.canvasRenderer.SetAlpha(Mathf.Lerp(1, 0, t) );

		}, 0, 1, 0.7f).setEase(LeanTweenType.easeInOutSine).setDelay(2f);
	}

    /// <summary>
    /// Replaces only the description, keeping the title and layout.
    /// </summary>
    public void Update_miniQuestUi(string _msg)
    {
		r.txt_stepDescription.text = _msg;
    }

	public void Hide_minQuestUi()
    {
	}

	/// <summary>
	/// Picks its behaviour from the step's runtime type. Each branch first registers a QuestManager
	/// check and then shows the intro. A step of any other type does nothing. _stepDataIdx is used
	/// only by TalkTo.
	/// </summary>
	public void Show_questState(Quest _quest, int _stepIdx, int _stepDataIdx, Pawn _pawn){



		// A null _quest keeps the previously stored quest.
		if (_quest!= null) {
			quest = _quest;
		}

		// Start측 퀘스트이면 퀘스트의 진행사항을 판단하는 체크루틴을 실행한다

		var step = quest.steps[_stepIdx];
		if (step is QuestStep.MoveTo)
		{
			var _step = (QuestStep.MoveTo)step;
			QuestManager.ins.StartCheckQuestMoveTo(_step, _pawn);
		
			string str = step.description.ToStr();
			// An empty description falls back to a localized default text.
			if (str==string.Empty){
				str = "Move to the objective.".Get("목적지까지 이동하세요.");
			}
			
			// The running dialog is stopped before the intro; the step's own dialog starts only
			// after the intro ends, about 2.5s later.
			Jui.ins.Stop_dialog();
			StartCoroutine(IEnum_showStepIntro(_pawn, step.title.ToStr(), str, () => {
				StartCoroutine(Jui.ins.IEnum_showDialog(_step.dials));
			}));
		}
		else if (step is QuestStep.TalkTo)
		{
			var _step = (QuestStep.TalkTo)step;
			print(_stepDataIdx);
			var _data = _step.datas[_stepDataIdx];

			// A missing stage falls back to the Stage on QuestManager's object, and that value is
			// written into the step data.
			if (_data.stage == null) {
				_data.stage = QuestManager.ins.GetComponent<Stage>();
			}

			// If no interactable's name equals actorName, Find yields null, and that null is
			// passed to the check as it is.
			Interactable actor = _data.stage.interactables.Find(x => x.name == _data.actorName);
			QuestManager.ins.StartCheckQuestTalkTo(_step, actor, _pawn);
			
			// TalkTo plays no dialog after its intro.
			StartCoroutine(IEnum_showStepIntro(_pawn,quest.steps[_stepIdx].title.ToStr(), JLang.Get("Talk to " + _data.actorName + ".", _data.actorName + "와 대화하세요.")));
		}
		else if (step is QuestStep.Gather)
		{
			var _step = (QuestStep.Gather)step;
			QuestManager.ins.StartCheckQuestGather(_step, _pawn);

			var str = QuestManager.ins.GetGatherDescription(_pawn);
			
			Jui.ins.Stop_dialog();
			StartCoroutine(IEnum_showStepIntro(_pawn,
				quest.steps[_stepIdx].title.ToStr(), str, () =>
				{
					StartCoroutine(Jui.ins.IEnum_showDialog(_step.dials));
				}));
		}
        else if (step is QuestStep.Kill)
        {
            var _step = (QuestStep.Kill)step;
            QuestManager.ins.StartCheckQuestKill(_step, _pawn);

            // Unlike MoveTo and Gather, this branch does not stop the current dialog before its
            // intro.
            var str = QuestManager.ins.GetKillDescription(_pawn);

            StartCoroutine(IEnum_showStepIntro(_pawn,
                    quest.steps[_stepIdx].title.ToStr(), str, () =>
                    {
                        StartCoroutine(Jui.ins.IEnum_showDialog(_step.dials));
                    }));
        }
		else if (step is QuestStep.SendTo)					{
			var _step = (QuestStep.SendTo)step;

			// Only the first data entry of a SendTo step is used.
			if (_step.datas[0].stage== null) {
				_step.datas[0].stage = QuestManager.ins.GetComponent<Stage>();
			}

			Interactable target = _step.datas[0].stage.interactables.Find(x => x.name == _step.datas[0].to);
			// The stored quest: _quest is null when the caller relied on the fallback.
			QuestManager.ins.StartCheckQuestSendTo(quest, _step, target, _pawn);

			
			StartCoroutine(IEnum_showStepIntro(_pawn, quest.steps[_stepIdx].title.ToStr(), JLang.Get("Bring it to " + _step.datas[0].to + ".", _step.datas[0].to + "에게 전달해라.")));
		}

	}

	public void Update_questState(string _description){
		r.txt_stepDescription.text = _description;
	}

	/// <summary>
	/// Timeline: set the texts and the large layout, fade in for 0.3s, wait 1.5s, shrink for 0.7s,
	/// wait 1s, hide the background, then run the callback, for about 2.5s in total. The 1s wait
	/// outlasts the 0.7s tween, so the shrink ends before the object is hidden.
	/// </summary>
	IEnumerator IEnum_showStepIntro(Pawn _questReciever, string _title, string _description, Action _actOnComplete=null)
	{
		var rtr = r.img_stepBg.GetComponent<RectTransform>();
		var titleTr = r.txt_stepTitle.GetComponent<RectTransform>();

		r.txt_stepTitle.text = _title;
		r.txt_stepDescription.text = _description;

		r.img_stepBg.gameObject.SetActive(true);

		
		Vector2 refPosStart = new Vector2(-290, 75);

		Vector2 refPosEnd = new Vector2(-455,255);

		rtr.anchoredPosition = refPosStart;

		titleTr.anchoredPosition = refPosStart+ new Vector2(25, -25);

		titleTr.sizeDelta = new Vector2(655, 50);
		rtr.sizeDelta = new Vector2(700, 300);
		r.txt_stepDescription.fontSize = 33;



		r.cg_questInfo.alpha = 0;

		r.img_stepBg.canvasRenderer.SetAlpha(1);


		LeanTween.value(r.cg_questInfo.gameObject, t =>
		{
			r.cg_questInfo.alpha = t;
		}, 0, 1, 0.3f).setEase(LeanTweenType.easeOutCubic);

		yield return new WaitForSeconds(1.5f);


		// This tween targets the canvas group's object, while Show_minQuestUi tweens on this
		// component's object.
		LeanTween.value(r.cg_questInfo.gameObject, t =>
		{
			rtr.anchoredPosition = Vector2.Lerp(refPosStart, refPosEnd, t);
			titleTr.anchoredPosition = Vector2.Lerp(refPosStart + new Vector2(25, -25), refPosEnd+ new Vector2(3, -3), t);
			rtr.sizeDelta = Vector2.Lerp(new Vector2(700, 300), new Vector2(230, 90), t);
			titleTr.sizeDelta = Vector2.Lerp(new Vector2(655, 50), new Vector2(220,23) , t);
			r.txt_stepDescription.fontSize = Mathf.RoundToInt(Mathf.Lerp(33, 18, t));

			r.img_stepBg.canvasRenderer.SetAlpha(Mathf.Lerp(1, 0, t) );

		}, 0, 1, 0.7f)
		.setEase(LeanTweenType.easeInOutSine);
		

		yield return new WaitForSeconds(1f);


		r.img_stepBg.gameObject.SetActive(false);

		if (_actOnComplete!=null) {
			_actOnComplete();
		}
	}
	
	#region 퀘스트 수락 팝업 관련 메서드들

	/// <summary>
	/// Stores the popup state for the click handler and fills the reward area in both modes. In
	/// Complete mode it also grants the rewards and advances stage progress right away.
	/// </summary>
	public void ShowQuestPopup(QuestPopupMode _mode, Interaction.Quest _interactionQuest, Pawn _questReceiver, Quest _quest){

		this.questPopupMode = _mode;
		this.interactionQuest=_interactionQuest;
		this.questReceiver=_questReceiver;
		if (_quest!= null) {
			quest = _quest;
		}
		
		r.rtr_questReceivePopup.gameObject.SetActive(true);
		var reward = quest.info.reward;
		
		//	{  보상 부분
		
		if (reward.gold<=0  && reward.exp<=0 && reward.thingInfos.Count<=0) {
			r.root_rewards.gameObject.SetActive(false);
		}else{
			r.root_rewards.gameObject.SetActive(true);
			
			if (reward.gold>0) {
				r.iconTr_gold.gameObject.SetActive(true);
				r.iconTr_gold.Find("img_icon").GetComponent<Image>().sprite = App.ins.gold.icon;
				// For example, 150 gold shows as "150G".
				r.iconTr_gold.Find("txt_quantity").GetComponent<Text>().text = reward.gold+"G";
			}	else	{
				r.iconTr_gold.gameObject.SetActive(false);
			}
			
			if (reward.exp>0) {
				r.iconTr_exp.gameObject.SetActive(true);
				r.iconTr_exp.Find("img_icon").GetComponent<Image>().sprite = App.ins.exp.icon;
				r.iconTr_exp.Find("txt_quantity").GetComponent<Text>().text = reward.exp.ToString();
			}	else	{
				r.iconTr_exp.gameObject.SetActive(false);
			}
			
			// With 3 slots and 2 reward items, slots 0 and 1 are filled and slot 2 is hidden.
			for (int i = 0; i < r.iconTr_things.Length; i++) {
				if (i<reward.thingInfos.Count) {
					var tr = r.iconTr_things[i];
					tr.gameObject.SetActive(true);
					tr.Find("img_icon").GetComponent<Image>().sprite = reward.thingInfos[i].thing.icon;
					tr.Find("txt_lv").GetComponent<Text>().text = reward.thingInfos[i].lv.ToString();
					tr.Find("txt_name").GetComponent<Text>().text = reward.thingInfos[i].thing.fullName.ToStr();
					// For example, a quantity of 5 shows as "X5".
					tr.Find("txt_quantity").GetComponent<Text>().text = "X"+reward.thingInfos[i].quantity;	
				}else{
					r.iconTr_things[i].gameObject.SetActive(false);
				}
			}
		}
		
		switch (_mode) {
			case QuestPopupMode.Receive:
			
			r.txt_questTitle.text = quest.info.title.ToStr();
			r.txt_questDescription.text = quest.info.description.ToStr();
			
			// Stage quests can't be declined, so their cancel button is hidden.
			if (quest.isStageQuest) {
				r.btn_questRecieveCancel.gameObject.SetActive(false);
			}	else	{
				r.btn_questRecieveCancel.gameObject.SetActive(true);
			}
			
			break;
			
			//	퀘스트 완료 팝업 보여주기
			case QuestPopupMode.Complete:
			r.txt_questTitle.text = quest.info.resultTitle.ToStr();
			r.txt_questDescription.text = quest.info.resultDescription.ToStr();
			r.btn_questRecieveCancel.gameObject.SetActive(false);
			
			// 내(questReceiver) status에 보상을 적용한다
			
			// Gold and exp go to the profile (csd), as round rewards do; the pawn shows the profile's gold.
			User.ins.AddGold(reward.gold);
			User.ins.AddExpAndIsLvUp(reward.exp);
			// The pawn gets the profile's total gold after AddGold, not only the reward amount.
			questReceiver.Setgold(User.ins.csd.gold);
			
			// Every reward item is granted, also those beyond the icon slots.
			for (int i = 0; i < reward.thingInfos.Count; i++) {
				// Each item is a duplicate of the thing's template state; its p and q are set to
				// the thing and the quantity before it is added to the pawn.
				var _siS = reward.thingInfos[i].thing.s.Duplicate();
				_siS.p = reward.thingInfos[i].thing;
				_siS.q = reward.thingInfos[i].quantity;
				questReceiver.AddSiS(_siS);
			}
			
			// Progress moves to the stage after the current one and never goes down; the profile takes it too (a pawn
			// with a reset loadout holds a copy of the profile's data).
			questReceiver.s.stageIdx = Mathf.Max(questReceiver.s.stageIdx, Stage.ins.idx+1);		
			// Only the first pawn entry of the profile is updated. For example, a stageIdx of 2 on
			// stage 4 becomes 5.
			User.ins.s.pawnSs[0].stageIdx = questReceiver.s.stageIdx;
			
			// Stage quests are not saved here.
			if(!quest.isStageQuest){
				User.ins.SaveAllAndSync();
			}
			break;
			
			default:
			break;
		}
	}
	
	
	/// <summary>
	/// Acts on the mode and quest stored by the last ShowQuestPopup call.
	/// </summary>
	public void OnClick_recieveQuest(){
		
		switch (questPopupMode) {
			case QuestPopupMode.Receive:
			
			// If questSs is null, ?. yields null and the new-quest branch runs.
			var _sS = questReceiver.s.questSs?.Find(x=>x.id==this.quest.id);
			if (_sS!=null) {
				Debug.Log("이미 가지고 있는 퀘스트임.. 반복퀘스트인 경우");
				_sS.stepIdx = 0;
				_sS.stepDataIdx = 0;
				_sS.isCompleted = false;
				
				// A repeated quest moves to the front, matching where new quests are inserted, so
				// the newest is first.
				questReceiver.s.questSs.Remove(_sS);
				questReceiver.s.questSs.Insert(0, _sS);
				
				// Reusing an existing QuestS skips the interaction swap and the save that a new
				// quest gets.
				QuestManager.ins.questS = _sS;
				
			}	else	{								//	반복 퀘스트가 아니면...
				var _questS = new QuestS();
				_questS.p = quest;
				_questS.id = quest.id;
				_questS.stepIdx = 0;
				_questS.stepDataIdx = 0;
				_questS.isCompleted = false;
				_questS.cnts = new Dictionary<string, int>();
				
				QuestManager.ins.questS = _questS;	//	로컬에 저장시 한번에 json화 시킬수 있도록 동적으로 커플링시킬꺼임.. start할때 캐릭에 넣어줌.
				
				// A stage quest is held only by QuestManager and is not added to the pawn's list
				// or saved.
				if (!quest.isStageQuest) {
					if(questReceiver.s.questSs==null) {
						questReceiver.s.questSs = new List<QuestS>();
					}
					questReceiver.s.questSs.Insert(0, _questS);
					User.ins.SaveAllAndSync();
				}
                
                
                //	! 기존의 인터랙션에 퀘스트 아이콘을 제거하고, 퀘스트 시작시 모습을 추가한다
                if(QuestManager.ins.questCaster!=null){
					QuestManager.ins.questCaster.interactions.Remove(QuestManager.ins.questInteraction);
					var _talk = new Interaction.Talk();
					_talk.dials = quest.info.dials_onIng;
					_talk.overridedTitle = new JLang.Data("Quest in progress", "퀘스트 진행중");

					QuestManager.ins.questCaster.interactions.Add(_talk);

                    var uiMark = UiMarkManager.ins.AddUiMark(interactionQuest.uiMark.uiMarkCtrl, UiMark.Type.QuestStarted, false);
                    Destroy(interactionQuest.uiMark.gameObject);
                    interactionQuest.uiMark = uiMark;
                    
                }
				
				
			}
			
			// The popup closes first; step 0 is shown 0.3s later.
			r.rtr_questReceivePopup.gameObject.SetActive(false);
				LeanTween.delayedCall(gameObject, 0.3f, () => {
				Show_questState( quest, 0, 0, questReceiver );			
			});
			
			
			break;	// 퀘스트 수락 팝업 
			
			//	퀘스트 완료 팝업
			case QuestPopupMode.Complete:
			Debug.Log("와우 퀘스트 컴프리트~~~");
			
			r.rtr_questReceivePopup.gameObject.SetActive(false);
			
			
			// Finishing a stage quest disconnects from Photon.
			if (quest.isStageQuest) {
				PhotonNetwork.Disconnect();
			}
			
			break;
			default:
			break;
		}
	}
	
	/// <summary>
	/// Only hides the popup; the stored popup state is left as it is.
	/// </summary>
	public void OnClick_cancleQuest(){
		r.rtr_questReceivePopup.gameObject.SetActive(false);
	}
	
	#endregion

	#region 퀘스트 창 내보이기

    /// <summary>
    /// The rows of the last call are cleared first.
    /// </summary>
    public void SetUiQuestLis(Pawn pawn)
    {
        i_uiQuestLis.DestroyImmediateAndClear();
        // Requires pawn.s.questSs to be non-null.
        for (int i = 0; i < pawn.s.questSs.Count; i++)
        {
            var questS = pawn.s.questSs[i];
			var go = Instantiate(p_uiQuestLi);
			i_uiQuestLis.Add(go);
            var tr = go.AttachTo(uiQuestLiRoot, Vector2.zero);
            var text = tr.Find("txt_quest").GetComponent<Text>();
            
			text.text = questS.p.info.title.ToStr();
			
			if (questS.isCompleted)
			{
				// For example, a finished quest's row reads "Title(Complete)".
				text.text += "("+"Complete".Get("완료됨")+")";
			}
            
			var button = tr.GetComponentInChildren<Button>();
            // questS is declared inside the loop, so each button keeps its own quest, and stepIdx
            // is read at click time, showing the current step title.
            button.onClick.AddListener(() => {
				
				var desc = questS.p.info.description.ToStr();
				desc += "\n"+questS.p.steps[questS.stepIdx].title.ToStr();
			
				Jui.ins.Show_popupOk(desc, null);

            });

        }

	}

	#endregion
}
