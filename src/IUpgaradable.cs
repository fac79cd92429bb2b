/// <summary>
/// Applies its level-dependent effect to the owner (skins, options).
/// </summary>
public interface IUpgaradable {
	void	ApplyLvAndOption(Actor _owner, int _lv);
}
