/*
 * Holds inspector-set lists, per thing type, of a localized name and its UiActorDescription
 * entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UiActorDescriptionSub : MonoBehaviour {
	
	public List<ThingTypeInfo> thingTypes;

	[Serializable]
	public class ThingTypeInfo {
		public Thing.Type type;
		public JLang.Data name;
		public List<UiActorDescription> uiADSs;
	}
}
