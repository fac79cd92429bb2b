using UnityEngine;

namespace Host
{
	static class StageWorld
	{
		public static void Build(Stages.Info info, Transform canvas)
		{
		}
	}
}
