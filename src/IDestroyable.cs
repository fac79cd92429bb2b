/// <summary>
/// Takes damage (OnHit) or blocks it (OnBlock); hit boxes and explosions pass damage through it.
/// </summary>
public interface IDestroyable {
	void	OnHit(DmgInfo _d);
	void	OnBlock(DmgInfo _d);
}
