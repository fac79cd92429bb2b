using UnityEngine;

namespace Host
{
	static class StageTrade
	{
		public static void Build(Stages.Info info, Transform canvas)
		{
		}
	}
}
