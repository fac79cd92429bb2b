/*
 * Serializable buff state of type, level and time left; Clone copies it shallowly.
 */
using System;
using UnityEngine;

[Serializable]
public class BuffS : ICloneable {
	public BuffType type;
	public int lv;
	public float leftT;

	public object Clone() {
		return this.MemberwiseClone();
	}
}
