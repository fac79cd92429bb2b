using UnityEngine;

namespace Host
{
	static class StageHazards
	{
		public static void Build(Stages.Info info, Transform canvas)
		{
		}
	}
}
