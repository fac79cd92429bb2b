using System;

/// <summary>
/// A typed number kept with an item's saved state (ammo in the magazine, key code of a key).
/// </summary>
[Serializable]
public class ActorData : ICloneable {
	public enum Type {
		AmmoInMag,
		Keycode
	}

	public Type		type;
	public float	v;

	public object Clone() {
		return MemberwiseClone();
	}
}
