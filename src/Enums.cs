// Game-wide enums. Values cross the network and saves as ints, so the order is part of the data.

/// <summary>
/// Teams. ToString is used as the GameObject tag of the faction; UiFaction casts button indices
/// (A = 0, R = 1). H is hostile to every side, None has no team.
/// </summary>
public enum Faction {
	A,
	R,
	H,
	None
}

public enum StatType {
	Hp,
	HpRegen,
	Stamina,
	StaminaRegen,
	Mass,
	MagCapa,
	Power,
	AtkInterval,
	AtkRange,
	KnockBack,
	CrtChance,
	CrtRate,
	AccuracyFactor,
	ShotSpeed,
	ReloadReduceRate,
	ReloadTime,
	MaxAmmoCapa,
	HeatDelay,
	HeatCapa,
	Defense,
	Strength,
	CoolTime,
	Condition
}

public enum DmgType {
	Default,
	Critical,
	HeadShot,
	Debuff,
	DeadZone,
	SaftyZone
}

public enum ChatType {
	System,
	Whisper,
	Nearby,
	Room = 3
}

// The enums below are only stored, compared and cast from ints by the scripts (buff lists, grade
// index into Skin.gradeSpecifics, mastery lists, user locale); no member is named in code.
public enum BuffType {
}

public enum Grade {
}

public enum Mastery {
}

public enum Locale {
}
