using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Host.Kit;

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
			new Info { name = "relic_ruins", scene = "3_relic", mode = Stage.Mode.Wave, modeEn = "Relic defence", modeKo = "유물 방어", en = "Ruins", ko = "유적", idx = 3, minLv = 10, maxLv = 50, maxPlayers = 4 },
			new Info { name = "race_track", scene = "5_race", mode = Stage.Mode.Race, modeEn = "Race", modeKo = "레이스", en = "Track", ko = "트랙", idx = 1000, minLv = 1, maxLv = 99, maxPlayers = 6 },
			new Info { name = "village", scene = "1_village", mode = Stage.Mode.TeamDeathMatch, modeEn = "Village", modeKo = "마을", en = "Trading post, village and yard", ko = "교역소, 마을, 야적장", idx = 0, minLv = 1, maxLv = 99, maxPlayers = 10 },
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
			stage.isSpawnBots = new[] { Stage.Mode.TeamDeathMatch, Stage.Mode.DeathMatch, Stage.Mode.BattleRoyal, Stage.Mode.Wave }.Contains(info.mode);
			go.AddComponent<QuestManager>();
			return stage;
		}

		// the round timeline of a mode: each state with how long it lasts (GameManager.stateInfos)
		static readonly Dictionary<Stage.Mode, (GameManager.State state, float duration)[]> timelines = new Dictionary<Stage.Mode, (GameManager.State, float)[]>
		{
			{ Stage.Mode.TeamDeathMatch, new[] { (GameManager.State.Playing, 300f), (GameManager.State.Finish, 20f) } },
			{ Stage.Mode.DeathMatch, new[] { (GameManager.State.Playing, 300f), (GameManager.State.Finish, 20f) } },
			{ Stage.Mode.BattleRoyal, new[] { (GameManager.State.Waiting, 30f), (GameManager.State.Ready, 30f), (GameManager.State.Playing, 300f), (GameManager.State.Finish, 20f) } },
			{ Stage.Mode.Wave, new[] { (GameManager.State.Waiting, 15f), (GameManager.State.Playing, 600f), (GameManager.State.Finish, 20f) } },
			{ Stage.Mode.Race, new[] { (GameManager.State.Waiting, 10f), (GameManager.State.Playing, 300f) } },
		};

		// the round results the result panel titles
		static readonly (UiTdmResult.Type type, string en, string ko, Color color, bool success)[] results =
		{
			(UiTdmResult.Type.BlueTeamWin, "Blue team wins", "블루팀 승리", new Color(0.2f, 0.4f, 1f, 1f), true),
			(UiTdmResult.Type.RedTeamWin, "Red team wins", "레드팀 승리", new Color(1f, 0.2f, 0.2f, 1f), true),
			(UiTdmResult.Type.TeamLose, "Your team lost", "패배", new Color(0.4f, 0.4f, 0.4f, 1f), false),
			(UiTdmResult.Type.Draw, "Draw", "무승부", new Color(0.7f, 0.7f, 0.7f, 1f), false),
			(UiTdmResult.Type.Sucess, "Success", "성공", new Color(0.2f, 0.8f, 0.3f, 1f), true),
			(UiTdmResult.Type.Fail, "Failed", "실패", new Color(0.4f, 0.4f, 0.4f, 1f), false),
		};

		// the stage scene: ground, spawn roots, sounds and the scene camera (SceneBase), the scene's default stage, the GameManager with its UI,
		// the local player's controls and HUD, Jui and an EventSystem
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
			Set(sceneBase, "sceneCam", new GameObject("sceneCam", typeof(Camera)).GetComponent<Camera>());
			// the scene's own stage (GameManager replaces it with the chosen one): what the HUD reads before that
			Prefab(info);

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
			Set(result, "typeInfos", results.Select(r => new UiTdmResult.TypeInfo { type = r.type, title = new JLang.Data(r.en, r.ko), titleBarColor = r.color, isSuccess = r.success }).ToList());
			GameObject li = null;
			StandIn.BuildPrefabs(() => li = Row(new GameObject("li_result", typeof(RectTransform)).transform, "txt_ranking", "img_icon", "txt_lv", "txt_name", "txt_kd", "txt_score").gameObject);
			Set(result, "p_li", li);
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
			control.keyboardAndMouse = new JInputKeyboardAndMouse();
			control.touch = new JInputDualTouch();
			TitleGold.Option(canvas);
			Controls(control);
			Hud(canvas);

			gm.uiGamePopup = popups;
			Set(gm, "uiTdmResult", result);
			gm.uiCtrls = new List<GameManager.UiControlInfo> { new GameManager.UiControlInfo { type = GameManager.CtrlType.humanFps, ui = control } };
			Set(gm, "uiGameMains", new Dictionary<Stage.Mode, UiGameMainUi> { { info.mode, main } });
			Set(gm, "stateInfos", timelines.Where(t => t.Key == info.mode).ToDictionary(t => t.Key,
				t => t.Value.Select(s => new GameManager.StateInfo { state = s.state, duration = s.duration }).ToList()));

			// what the other jobs place in a stage, each in its own file
			StageModes.Build(info, canvas);
			StageTrade.Build(info, canvas);
			StageWorld.Build(info, canvas);
			StageHazards.Build(info, canvas);
			StageVisuals.Build(info, canvas);
		}

		// the on-screen controls besides the sticks: jump, dash, sprint and crouch, the item in hand's buttons, and the shortcut bar (six
		// buttons, five more on the right)
		static void Controls(UiControl control)
		{
			Transform pn = control.r.pn_ctrl.transform;
			StandIn.Wire(Ui("btn_jump", pn, typeof(Button)).GetComponent<Button>().onClick, control, "Jump");
			StandIn.Wire(Ui("btn_dash", pn, typeof(Button)).GetComponent<Button>().onClick, control, "Dash");
			foreach (string tg in new[] { "sprint", "crouch" })
			{
				var toggle = Ui("tg_" + tg, pn, typeof(Toggle)).GetComponent<Toggle>();
				toggle.isOn = false;
				StandIn.Wire(toggle.onValueChanged, control, "Toggle_" + tg);
			}
			// the item in hand, held while on: attack (an automatic gun fires, another gun aims and fires when let go, a blade strikes
			// and a grenade is thrown when let go) and its second use (a blade guards, a gun reloads); a tap on aim turns aiming on or
			// off (shown for a gun that has it); reload, as the R key
			foreach (var (tg, method) in new[] { ("tg_attack", "Toggle_btn0_0"), ("tg_guard", "Toggle_btn0_1") })
			{
				var toggle = Ui(tg, pn, typeof(Toggle)).GetComponent<Toggle>();
				toggle.isOn = false;
				StandIn.Wire(toggle.onValueChanged, control, method);
			}
			control.r.btn_aim.transform.SetParent(pn, false);
			StandIn.Wire(control.r.btn_aim.AddComponent<Button>().onClick, control, "Toggle_btn0_2", true);
			StandIn.Wire(Ui("btn_reload", pn, typeof(Button)).GetComponent<Button>().onClick, control, "Reload");

			var bar = control.r.pn_shortcut.AddComponent<UiShortCutManager>();
			Transform right = Ui("rightBtnsRoot", bar.transform);
			Set(bar, "rightBtnsRoot", right.gameObject);
			Set(bar, "leftBtns", Enumerable.Range(0, 6).Select(i => ShortCutBtn(bar, bar.transform, i)).ToArray());
			Set(bar, "rightBtns", Enumerable.Range(6, 5).Select(i => ShortCutBtn(bar, right, i)).ToArray());
		}

		static UiShortCutBtn ShortCutBtn(UiShortCutManager bar, Transform parent, int idx)
		{
			Transform t = Ui("btn_shortCut" + idx, parent, typeof(Button));
			var b = t.gameObject.AddComponent<UiShortCutBtn>();
			Set(b, "btn", t.GetComponent<Button>());
			Set(b, "img_selectedMarks", new[] { Ui("img_selectedMark", t, typeof(Image)).GetComponent<Image>() });
			StandIn.Wire(t.GetComponent<Button>().onClick, bar, "OnClick_shortCut", idx);
			UnityEngine.Object.Destroy(Filler.Fill(b).thing.gameObject); // a button holds no item until the bar is set (a race ride never sets it)
			return b;
		}

		// what the local pawn and the round show on the canvas: cross hair, spectator camera, mini score, player list, marks over pawns, chat
		static void Hud(Transform canvas)
		{
			var cross = Ui("CrossHair", canvas).gameObject.AddComponent<CrossHair>();
			Set(cross, "isOnMasterCanvas", true);
			Filler.Fill(cross);
			cross.cr_scope.gameObject.SetActive(false); // the scope shows only while a gun with one aims

			var freeCam = Ui("FreeCam", canvas).gameObject.AddComponent<FreeCam>();
			freeCam.camTr = new GameObject("freeCam", typeof(Camera)).transform;
			Filler.Fill(freeCam);
			// the killer's or ally's name and record show with the spectator camera, and go with it
			Filler.Nest(freeCam, "camTr", "img_icon", "txt_name", "txt_record", "rootGo_markKiller");

			var mini = Ui("UiMiniScore", canvas).gameObject.AddComponent<UiMiniScore>();
			Transform li = Ui("li_score", mini.transform);
			Set(mini, "liP", Row(li, "txt_rank", "txt_score", "txt_name", "img_icon", "img_hpBar").gameObject);
			var teamColors = new Dictionary<string, Color> { { "A", new Color(0.3f, 0.5f, 1f, 1f) }, { "R", new Color(1f, 0.3f, 0.3f, 1f) }, { "H", Color.white } };
			mini.tagColors = teamColors;
			mini.tagColorsOnDie = teamColors.ToDictionary(kv => kv.Key, kv => kv.Value * 0.5f);
			Set(mini, "playerColor", new Color(1f, 0.9f, 0.2f, 1f));
			Set(mini, "playerColorOnDie", new Color(0.5f, 0.5f, 0.5f, 1f));
			Filler.Fill(mini);

			var list = Ui("UiPlayerList", canvas).gameObject.AddComponent<UiPlayerList>();
			Transform root = Ui("rootGo", list.transform), popup = Ui("popupRt", root);
			Set(list, "rootGo", root.gameObject);
			Set(list, "popupRt", popup);
			Transform team = Ui("li_team", popup), header = Ui("header", team, typeof(Image));
			Ui("txt_factionName", header, typeof(Text)); Ui("img_factionIcon", header, typeof(Image)); Ui("content", team);
			Set(list, "p_playerList", team.gameObject);
			Set(list, "p_playerLi", Row(Ui("li_player", popup), "img_icon", "txt_rank", "txt_name", "txt_kd", "txt_record", "txt_record0", "txt_record1").gameObject);
			Filler.Fill(list);
			Filler.Nest(list, "popupRt", "resultRt", "txt_roomName", "txt_info", "txt_roomInfo");
			Filler.Nest(list, "resultRt", "txt_localRank", "txt_rewardGold", "txt_rewardExp");
			StandIn.Wire(Btn("btn_quit", popup).onClick, list, "OnClick_quit");
			StandIn.Wire(Btn("btn_globalRanking", popup).onClick, list, "OnClick_globalRanking");

			var marks = Ui("UiMarkManager", canvas).gameObject.AddComponent<UiMarkManager>();
			marks.mode = UiMark.Mode.Fps;
			marks.uiMarkPrefabs = new Dictionary<UiMark.Type, UiMark> { { UiMark.Type.Ally, Mark("uiMark_ally", true) }, { UiMark.Type.Enemy, Mark("uiMark_enemy", false) } };

			var chat = Ui("ChatManager", canvas).gameObject.AddComponent<ChatManager>();
			Set(chat, "styles", Enum.GetValues(typeof(ChatType)).Cast<ChatType>().ToDictionary(t => t, t => new ChatStyle { nameColor = t == ChatType.System ? new Color(1f, 0.9f, 0.2f, 1f) : Color.white, msgColor = Color.white }));
			Filler.Fill(chat);
			Filler.Nest(chat, "cg_txtChat", "txt_chat");
		}

		// a list row: a template object with the named texts and images a script finds in it
		static Transform Row(Transform row, params string[] parts)
		{
			foreach (string p in parts) Ui(p, row, p.StartsWith("img_") ? typeof(Image) : typeof(Text));
			return row;
		}

		// the mark over a pawn: its name, icon and health, shown always (allies) or when hit (enemies), kept at the screen edge when off sight
		static UiMark Mark(string name, bool always)
		{
			UiMark mark = null;
			StandIn.BuildPrefabs(() =>
			{
				mark = new GameObject(name, typeof(RectTransform)).AddComponent<UiMark>();
				Transform root = Ui("uiRootGo", mark.transform, typeof(CanvasGroup));
				Set(mark, "uiRootGo", root.gameObject);
				Set(mark, "isShownAlways", always);
				Set(mark, "isShownInOffLOS", always);
				Set(mark, "txt_targetName", Ui("txt_targetName", root, typeof(Text)).GetComponent<Text>());
				Set(mark, "img_icon", Ui("img_icon", root, typeof(Image)).GetComponent<Image>());
				Set(mark, "img_hpBar", Ui("img_hpBar", root, typeof(Image)).GetComponent<Image>());
				Set(mark, "tr_normalMark", Ui("tr_normalMark", root));
				Set(mark, "tr_dirMark", Ui("tr_dirMark", root));
			});
			return mark;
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

		static void Hide(Component c, params string[] fields)
		{
			foreach (string f in fields) ((Component)Get(c, f)).gameObject.SetActive(false);
		}

	}
}
