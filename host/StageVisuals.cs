using UnityEngine;

namespace Host
{
	static class StageVisuals
	{
		public static void Build(Stages.Info info, Transform canvas)
		{
		}
	}
}
