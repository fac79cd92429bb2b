/*
 * Builds a Data bundle describing a pawn or slot item: its skin, grade, level and the stats that
 * have a display entry in statInfos, each paired with its range and value objects.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

public class UiActorDescription : MonoBehaviour {
	
	[SerializeField]
	public UiActorDescriptionSub uiAds;

	public List<StatInfo> statInfos;

	public Data GetData (Skin _skin, SkinS _skinS, Actor _statROwner, Controllable _globalOptsHolder, Grade _grade, int _lv) {

		List<StatR> statRs = null;
		List<StatS> statSs = null;
		if (_statROwner is Pawn) {
			statRs = (_statROwner as Pawn).statRs;
			statSs = (_statROwner as Pawn).s.statSs;
		} else if (_statROwner is SlotItem) {
			var slotItem = _statROwner as SlotItem;
			statRs = slotItem.statRs;
			statSs = slotItem.s.statSs;
			// For slot items the stat values are recomputed from level, skin state and the global
			// options holder before display.
			statSs = StatStatic.CreateOrUpdateStatSs(statSs, _statROwner, _globalOptsHolder, _lv, statRs, _skinS);
		}

		var actorSds = new List<StatInfo>();

		for (int i = 0; i < statRs.Count; i++) {
			// statRs[i] and statSs[i] are paired by index, so both lists must line up; stat types
			// with no StatInfo entry are skipped.
			var statInfo_ = statInfos.Find((x)=>x.t == statRs[i].t);
			if (statInfo_ != null) {
				// A shallow copy, so filling statR and statS leaves the shared template unchanged.
				var statInfo = (StatInfo)statInfo_.Clone();
				statInfo.statR = statRs[i];
				statInfo.statS = statSs[i];
				actorSds.Add(statInfo);
			}
		}

		return new Data () {
			skin = _skin,
			skinS = _skinS,
			actor = _statROwner,
			ctrl = _globalOptsHolder,
			statInfos = actorSds,
			grade = _grade,
			lv = _lv,
			uiAds = uiAds,
			uiAd = this
		};
		
	}

	[Serializable]
	public class StatInfo : ICloneable {
		public StatType t;
		[HideInInspector]
		public StatR statR;
		[HideInInspector]
		public StatS statS;

		public JLang.Data name;
		public float multiplier = 1;
		public JLang.Data prefix;
		public JLang.Data suffix;
		public object Clone () {
			return MemberwiseClone();
		}
	}
	public class Data {
		public Skin skin;
        public SkinS skinS;
        public Actor actor;
        public Controllable ctrl;
		public Grade grade;
		public int lv;
		public UiActorDescription uiAd;
		public UiActorDescriptionSub uiAds;
		public List<StatInfo> statInfos;

	}

}
