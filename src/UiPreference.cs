/*
 * Shows a preferences panel whose sliders, one per Preference.Type key in slides, are loaded from
 * and saved to User.ins.s.preferences.
 */
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;
using System.Collections.Generic;

public class Preference {
	public enum Type { LookSense, LookZoomSense, MoveSense }
}

public class UiPreference : SerializedMonoBehaviour {
	public Dictionary<Preference.Type, Slider> slides;
	bool isOn;
	public GameObject rootGo;

	public void Toggle() {
		isOn = !isOn;
		rootGo.SetActive(isOn);
		if (isOn) {
			foreach (KeyValuePair<Preference.Type, Slider> kvp in slides) {
				// Sliders reload saved values each time the panel opens, discarding unsaved moves.
				slides[kvp.Key].value = User.ins.s.preferences[kvp.Key];
			}
		}
	}

	public void OnClikck_ok() {
		print("..sadflksdf");
		foreach (KeyValuePair<Preference.Type, Slider> kvp in slides) {
			User.ins.s.preferences[kvp.Key] = slides[kvp.Key].value;
		}
	}
}
