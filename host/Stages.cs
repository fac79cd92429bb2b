using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
	// The stages the game offers: one stage prefab ("Stages/<name>") and one scene per mode.
	static class Stages
	{
		public class Info
		{
			public string name, scene, en, ko, modeEn, modeKo;
			public Stage.Mode mode;
			public int idx, minLv, maxLv, maxPlayers;
		}

		public static readonly List<Info> all = new List<Info>
		{
			new Info { name = "tdm_factory", scene = "1_tdm", mode = Stage.Mode.TeamDeathMatch, modeEn = "Team death match", modeKo = "팀 데스매치", en = "Factory", ko = "공장", idx = 0, minLv = 1, maxLv = 30, maxPlayers = 10 },
			new Info { name = "dm_factory", scene = "1_dm", mode = Stage.Mode.DeathMatch, modeEn = "Death match", modeKo = "데스매치", en = "Factory arena", ko = "공장 아레나", idx = 0, minLv = 1, maxLv = 30, maxPlayers = 8 },
			new Info { name = "br_island", scene = "2_br", mode = Stage.Mode.BattleRoyal, modeEn = "Battle royale", modeKo = "배틀로얄", en = "Island", ko = "섬", idx = 1, minLv = 5, maxLv = 40, maxPlayers = 16 },
			new Info { name = "wave_camp", scene = "3_wave", mode = Stage.Mode.Wave, modeEn = "Creature waves", modeKo = "웨이브", en = "Camp", ko = "캠프", idx = 2, minLv = 10, maxLv = 50, maxPlayers = 4 },
			new Info { name = "race_track", scene = "5_race", mode = Stage.Mode.Race, modeEn = "Race", modeKo = "레이스", en = "Track", ko = "트랙", idx = 1000, minLv = 1, maxLv = 99, maxPlayers = 6 },
			new Info { name = "tuto_base", scene = "4_tuto", mode = Stage.Mode.Tutorial, modeEn = "Tutorial", modeKo = "튜토리얼", en = "Training base", ko = "훈련소", idx = 1001, minLv = 1, maxLv = 99, maxPlayers = 1 },
		};

		public static void Register()
		{
			foreach (Info i in all)
			{
				Info info = i;
				StandIn.BuildPrefabs(() => StandIn.RegisterResource("Stages/" + info.name, Prefab(info)));
				StandIn.RegisterScene(info.scene, () => BuildScene(info));
			}
		}

		static Stage Prefab(Info info)
		{
			var go = new GameObject(info.name);
			var stage = go.AddComponent<Stage>();
			stage.mode = info.mode;
			stage.path = info.name;
			stage.sceneName = info.scene;
			stage.idx = info.idx;
			stage.title = new JLang.Data(info.en, info.ko);
			stage.allowedLv = new MinMax { min = info.minLv, max = info.maxLv };
			stage.allowedFactions = new List<Faction> { Faction.A, Faction.R };
			stage.maxPlayerCnt = info.maxPlayers;
			return stage;
		}

		// the round timeline of a mode: each state with how long it lasts (GameManager.stateInfos)
		static readonly Dictionary<Stage.Mode, (GameManager.State state, float duration)[]> timelines = new Dictionary<Stage.Mode, (GameManager.State, float)[]>
		{
			{ Stage.Mode.TeamDeathMatch, new[] { (GameManager.State.Playing, 300f), (GameManager.State.Finish, 20f) } },
			{ Stage.Mode.BattleRoyal, new[] { (GameManager.State.Waiting, 30f), (GameManager.State.Ready, 30f), (GameManager.State.Playing, 300f), (GameManager.State.Finish, 20f) } },
			{ Stage.Mode.Wave, new[] { (GameManager.State.Waiting, 15f), (GameManager.State.Playing, 600f), (GameManager.State.Finish, 20f) } },
		};

		// the stage scene: ground, spawn roots and sounds (SceneBase), the GameManager with its UI, Jui and an EventSystem
		static void BuildScene(Info info)
		{
			var ground = new GameObject("Ground").AddComponent<BoxCollider>();
			ground.size = new Vector3(200f, 1f, 200f);
			ground.center = new Vector3(0f, -0.5f, 0f);

			var sceneBase = new GameObject("SceneBase", typeof(PhotonView)).AddComponent<SceneBase>();
			sceneBase.spawnRoots = new Dictionary<Faction, Transform[]>
			{
				{ Faction.A, Roots(sceneBase.transform, "A", new Vector3(-30f, 0f, 0f), 90f) },
				{ Faction.R, Roots(sceneBase.transform, "R", new Vector3(30f, 0f, 0f), -90f) },
				{ Faction.H, Roots(sceneBase.transform, "H", new Vector3(0f, 0f, 40f), 180f) },
			};
			sceneBase.sound_bgm = new Stage.Sound { aClip = Resources.Load<AudioClip>("bgm_" + info.name) };
			sceneBase.sound_ambient = new Stage.Sound { aClip = Resources.Load<AudioClip>("ambient_" + info.name) };
			sceneBase.sceneActors = new List<Actor>();

			new GameObject("EventSystem", typeof(EventSystem));
			Transform canvas = Ui("Canvas", null, typeof(Canvas));
			Filler.Fill(Ui("Jui", canvas).gameObject.AddComponent<Jui>(), true);

			var gm = new GameObject("GameManager", typeof(PhotonView)).AddComponent<GameManager>();
			var popups = Filler.Fill(Ui("UiGamePopups", canvas).gameObject.AddComponent<UiGamePopups>());
			Filler.Nest(popups, "rt_killPopup", "img_killedIcon", "txt_killedName", "txt_killReward0", "txt_killReward1", "ptc_killPopup");
			Filler.Nest(popups, "rt_lvUpPopup", "txt_lv");
			Filler.Nest(popups, "rt_rankUpPopup", "txt_rank");
			Filler.Nest(popups, "rt_msgRoot", "txt_msg");
			Hide(popups, "rt_killPopup", "rt_lvUpPopup", "rt_rankUpPopup", "rt_msgRoot");

			var result = Ui("UiTdmResult", canvas).gameObject.AddComponent<UiTdmResult>();
			Set(result, "ugp", popups);
			Filler.Fill(result);
			Filler.Nest(result, "rt_root", "img_titleBar", "txt_titleBar", "txt_scoreByDmg", "txt_scoreByKill", "txt_bonusByTeamWin", "txt_bonusByRanking",
				"txt_scoreTotal", "txt_rewardGold", "txt_rewardExp", "txt_rewardGoldAd", "root_li");
			Hide(result, "rt_root");

			Transform mainUi = Ui("UiGameMain", canvas);
			UiGameMainUi main = info.mode == Stage.Mode.Wave ? mainUi.gameObject.AddComponent<UiGameMainUiWave>() : mainUi.gameObject.AddComponent<UiGameMainUi>();
			if (main is UiGameMainUiWave wave) wave.uiTdmResult = result;
			Set(main, "gm", gm);
			Filler.Fill(main);
			mainUi.gameObject.SetActive(false);

			// the local player's controls (shown when a pawn takes them)
			var control = Filler.Fill(Ui("UiControl", canvas).gameObject.AddComponent<UiControl>());

			gm.uiGamePopup = popups;
			Set(gm, "uiTdmResult", result);
			gm.uiCtrls = new List<GameManager.UiControlInfo> { new GameManager.UiControlInfo { type = GameManager.CtrlType.humanFps, ui = control } };
			Set(gm, "uiGameMains", new Dictionary<Stage.Mode, UiGameMainUi> { { info.mode, main } });
			Set(gm, "stateInfos", timelines.Where(t => t.Key == info.mode).ToDictionary(t => t.Key,
				t => t.Value.Select(s => new GameManager.StateInfo { state = s.state, duration = s.duration }).ToList()));
		}

		// two spawn points of a faction, facing the middle
		static Transform[] Roots(Transform parent, string faction, Vector3 at, float yaw)
		{
			return Enumerable.Range(0, 2).Select(i =>
			{
				var t = new GameObject("spawn_" + faction + i).transform;
				t.SetParent(parent, false);
				t.position = at + Quaternion.Euler(0f, yaw, 0f) * new Vector3(i * 4f - 2f, 0f, 0f);
				t.rotation = Quaternion.Euler(0f, yaw, 0f);
				return t;
			}).ToArray();
		}

		static Transform Ui(string name, Transform parent, params Type[] components)
		{
			var go = new GameObject(name, new[] { typeof(RectTransform) }.Concat(components).ToArray());
			go.transform.SetParent(parent, false);
			return go.transform;
		}

		static void Hide(Component c, params string[] fields)
		{
			foreach (string f in fields) ((Component)Get(c, f)).gameObject.SetActive(false);
		}

		static System.Reflection.FieldInfo Field(object o, string name)
		{
			for (Type t = o.GetType(); ; t = t.BaseType) if (t.GetField(name, Filler.Fields) is System.Reflection.FieldInfo f) return f;
		}
		static object Get(object o, string field) => Field(o, field).GetValue(o);
		static void Set(object o, string field, object value) => Field(o, field).SetValue(o, value);
	}
}
