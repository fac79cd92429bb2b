using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using static Host.Kit;

namespace Host
{
	// What the team death match stage holds for the visual effects (weather around the camera, a flickering lamp, a pulsing neon
	// sign, a reflection probe rendered every second, the scene camera's layer cull distances) and a spawner keeping crates on
	// the stage. Under --flight its marks run in flight mode, with the lock-on mark and the line manager that draws it.
	static class StageVisuals
	{
		public static bool flight;
		public const int PropLayer = 21;

		public static void Build(Stages.Info info, Transform canvas)
		{
			if (info.mode != Stage.Mode.TeamDeathMatch) return;
			new GameObject("fx_weather").AddComponent<WeatherFx>();
			At(new GameObject("lamp", typeof(Light)), new Vector3(0f, 4f, 12f)).AddComponent<PointLightFliker>();

			var neon = At(new GameObject("sign_neon"), new Vector3(0f, 3f, 14f)).AddComponent<MeshRenderer>();
			neon.sharedMaterials = new[] { new Material((Shader)null) { name = "mat_neon" } };
			var pulse = neon.gameObject.AddComponent<MatEffect>();
			Set(pulse, "property", "_EmissionColor");
			Set(pulse, "col0", new Color(0.1f, 0f, 0.2f, 1f));
			Set(pulse, "col1", new Color(1f, 0.2f, 0.8f, 1f));

			var probe = At(new GameObject("reflectionProbe", typeof(ReflectionProbe)), new Vector3(0f, 2f, 0f));
			Set(probe.AddComponent<RProbeUpdater>(), "rProbe", probe.GetComponent<ReflectionProbe>());

			// the scene camera draws pawns to 150 m and props to 60 m; other layers to its far plane
			var culls = new float[32];
			culls[Prefabs.PawnLayer] = 150f;
			culls[PropLayer] = 60f;
			Set(GameObject.Find("sceneCam").AddComponent<CamLayerCull>(), "culls", culls);

			Spawner();
			if (flight) Flight(canvas);
		}

		// two crates kept on three spots west of the middle: a crate taken away comes back on a free spot
		static void Spawner()
		{
			Actor crate = null;
			StandIn.BuildPrefabs(() =>
			{
				var go = new GameObject("crate");
				go.layer = PropLayer;
				var box = go.AddComponent<BoxCollider>();
				box.size = Vector3.one; box.center = new Vector3(0f, 0.5f, 0f);
				go.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material((Shader)null) { name = "mat_crate" } };
				crate = go.AddComponent<Actor>();
				crate.path = "crate";
				crate.fullName = new JLang.Data("Crate", "상자");
			});
			var spawner = new GameObject("Spawner", typeof(PhotonView)).AddComponent<Spawner>();
			Transform[] roots = Enumerable.Range(0, 3).Select(i => At(new GameObject("spawn_crate" + i), new Vector3(-20f + i * 5f, 0f, 15f)).transform).ToArray();
			foreach (Transform r in roots) r.SetParent(spawner.transform, true);
			spawner.s = new Spawner.S { spawnInfos = new[] { new Spawner.SpawnInfo { actor = crate, actors = new List<Actor>(), minLv = 1, maxLv = 1, targetCnt = 2, roots = roots } } };
		}

		// flight mode: every enemy mark stays shown (the lock-on reads their angle to the local controllable's heading); the lock-on
		// mark's root is a world object 35 m before the camera carrying its lines and its progress text
		static void Flight(Transform canvas)
		{
			var marks = canvas.GetComponentInChildren<UiMarkManager>();
			marks.mode = UiMark.Mode.Flight;
			Set(marks.uiMarkPrefabs[UiMark.Type.Enemy], "isShownAlways", true);

			new GameObject("JLineManager").AddComponent<JLineManager>().mat_line = new Material((Shader)null) { name = "mat_line" };
			var root = new GameObject("root_lockOnMark").transform;
			var info = new GameObject("txt_lockOnInfo", typeof(RectTransform), typeof(Text)).GetComponent<Text>();
			info.transform.SetParent(root, false);
			var lockOn = new GameObject("LockOnMark", typeof(RectTransform), typeof(AudioSource)).AddComponent<LockOnMark>();
			lockOn.transform.SetParent(canvas, false);
			lockOn.canvas = canvas.GetComponent<Canvas>();
			Set(lockOn, "root_lockOnMark", root);
			Set(lockOn, "txt_lockOnInfo", info);
			Set(lockOn, "ac_progress", Resources.Load<AudioClip>("Sounds/lockOnProgress"));
			Set(lockOn, "ac_lockedOn", Resources.Load<AudioClip>("Sounds/lockedOn"));
		}

		static GameObject At(GameObject go, Vector3 position)
		{
			go.transform.position = position;
			return go;
		}

	}
}
