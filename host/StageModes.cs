using UnityEngine;

namespace Host
{
	static class StageModes
	{
		public static void Build(Stages.Info info, Transform canvas)
		{
		}
	}
}
