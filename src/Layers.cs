/// <summary>
/// Layer indices (not masks). Cam holds the objects shown and picked by the viewer camera.
/// </summary>
public static class Layers {
	public const int	Cam	= 11;
}
