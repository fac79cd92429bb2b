using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	// The scenes the scripts load, built with only the objects and values the jobs need. Art is blank.
	static class Scenes
	{
		public const string Boot = "boot", Title = "0_title";

		public static void Register(GameHost host)
		{
			StandIn.RegisterScene(Boot, BuildBoot);
			StandIn.RegisterScene(Title, () => TitleScene.Build(host.options));
			Stages.Register();
			Prefabs.Register();
			ToolScenes.Register();
			StageVisuals.flight = host.options.flight;
			StageModes.Register();
			StageWorld.Register();
			StageTrade.Register();
		}

		static void BuildBoot()
		{
			var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
			var loading = new GameObject("LoadingManager", typeof(RectTransform));
			loading.transform.SetParent(canvas.transform, false);
			Filler.Fill(loading.AddComponent<LoadingManager>());
		}
	}
}
