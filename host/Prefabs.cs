using UnityEngine;

namespace Host
{
	// The prefabs the scripts load through Resources (pawns, items, skins, rides), built once at boot.
	static class Prefabs
	{
		public static void Register()
		{
		}
	}
}
