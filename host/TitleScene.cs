/*
 * Builds the title scene. Root makes the kept root with the user, app, scene control and info
 * managers. Build then adds an event system and a canvas with the shared panels, and takes one of
 * two paths. Full is the TitleManager with its mode list; Simple is TitleManagerSimple with the
 * stage list. Both paths end by making a TitleUi and calling its Build, which builds the
 * character, gear, gold and lobby screens from the canvas and the manager it was given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Host.Kit;

namespace Host
{
	// The title scene "0_title": the kept root (User, App, SceneControl and the game's info managers), the
	// title manager of the chosen kind and its screens. Buttons are wired as the inspector would.
	static class TitleScene
	{
		/// <summary>
		/// o.title chooses the path: an empty string builds Full, "stages" builds Simple with
		/// SelectStage, and any other value builds Simple with SelectGameMode.
		/// </summary>
		public static void Build(Options o)
		{
			// Root runs before the canvas, so User, App and the managers already exist when the
			// screens are made.
			App app = Root();
			new GameObject("EventSystem", typeof(EventSystem));
			Transform canvas = Ui("Canvas", null, typeof(Canvas));
			Filler.Fill(Ui("Jui", canvas).gameObject.AddComponent<Jui>(), true);
			var server = Filler.Fill(Ui("ServerInfoPanel", canvas).gameObject.AddComponent<ServerInfoPanel>());
			// The ranking button is made here for both paths: Full wires it to
			// App.ShowLeaderBoards, Simple to TitleManagerSimple.OnClick_ranking.
			Button ranking = Btn("btn_ranking", canvas);
			if (o.title == "") Full(canvas, ranking, app);
			else Simple(canvas, ranking, o.title == "stages" ? TitleManagerSimple.Type.SelectStage : TitleManagerSimple.Type.SelectGameMode);
		}

		// what the first scene's root holds; User keeps it (and everything on it) across scenes
		static App Root()
		{
			var root = new GameObject("App");
			var user = root.AddComponent<User>();
			user.csd = new User.CloudSaveData();
			// The user starts with all three sensitivities at 1 and a single default pawn.
			user.s = new User.S
			{
				preferences = new Dictionary<Preference.Type, float> { { Preference.Type.LookSense, 1f }, { Preference.Type.LookZoomSense, 1f }, { Preference.Type.MoveSense, 1f } },
				pawnSs = new List<PawnS> { Prefabs.DefaultPawnS() },
			};
			var app = root.AddComponent<App>();
			app.gameName = "Outpost"; app.version = 1.0f; app.marketUrl = "market://details?id=outpost";
			app.gold = new App.Specific { name = new JLang.Data("Gold", "골드") };
			app.exp = new App.Specific { name = new JLang.Data("Exp", "경험치") };
			Set(app, "unityAdsGameId", "outpost"); // Unity Ads starts (its stand-in has no ad unless a test sets one)

			// SceneControl sits under the root's transform, so it is kept along with the root.
			var sc = Filler.Fill(Ui("SceneControl", root.transform).gameObject.AddComponent<SceneControl>());
			AudioSource bgm = sc.gameObject.AddComponent<AudioSource>(), ambient = sc.gameObject.AddComponent<AudioSource>();
			sc.r.aSources_bgm = new List<AudioSource> { bgm };
			sc.r.aSources_ambient = new List<AudioSource> { ambient };
			sc.r.cv.gameObject.AddComponent<Canvas>();
			// Under reparents each filled part beneath its group, keeping local transforms: the
			// mini loading group holds its message, and the fade screen holds the progress bar and
			// the four texts.
			Under(sc.r.cv, sc.r.cg_loadingMini, sc.r.cg_stroy, sc.r.cg_fadeScreen);
			Under(sc.r.cg_loadingMini, sc.r.txt_loadingMiniMsg);
			Under(sc.r.cg_stroy, sc.r.txt_stroy);
			Under(sc.r.cg_fadeScreen, sc.r.img_progressBar, sc.r.txt_sceneTitle, sc.r.txt_sceneDescription, sc.r.txt_gameTip, sc.r.txt_progress);
			// Each entry of Stages.all becomes one StageInfo, every one marked as used in this
			// game.
			sc.stageInfos = Stages.all.Select(i => new SceneControl.StageInfo { isUseInThisGame = true, mode = i.mode, name = i.name, sceneName = i.scene }).ToList();
			Set(sc, "tips", new List<JLang.LongData> { new JLang.LongData("Reload before you run out.", "탄창이 비기 전에 재장전하세요."), new JLang.LongData("Stay with your team.", "팀과 함께 움직이세요.") });

			var info = root.AddComponent<GameInfo>();
			info.thingTypes = Enum.GetValues(typeof(Thing.Type)).Cast<Thing.Type>().Select(t => new ThingTypeInfo { type = t, name = new JLang.Data(t.ToString(), t.ToString()) }).ToList();
			// The colour runs from white to red by i / 3: Common (0) is white, Rare is a third of
			// the way, Epic two thirds, Legend (3) full red.
			info.grades = new[] { "Common", "Rare", "Epic", "Legend" }.Select((n, i) => new GradeInfo { grade = (Grade)i, color = Color.Lerp(Color.white, Color.red, i / 3f), name = new JLang.Data(n, n) }).ToList();
			info.buffs = new List<Buff>();
			info.allCharcterSkins = Prefabs.characterSkins;
			info.allMainWeaponSkinsForAi = Prefabs.mainWeaponSkins;
			info.rankInfo = root.AddComponent<RankInfo>();
			// Each tuple is (minLv, minKDR): (1, 0f) becomes "Rank 1" with score 100, and (10, 1f)
			// becomes "Rank 3" with score 300.
			info.rankInfo.infos = new[] { (1, 0f), (5, 0.5f), (10, 1f) }.Select((r, i) => new RankInfo.Info { name = new JLang.Data("Rank " + (i + 1), (i + 1) + "등급"), minLv = r.Item1, minKDR = r.Item2, score = 100f * (i + 1) }).ToList();
			// Faction A is blue; every other faction is red.
			root.AddComponent<FactionManager>().factionInfos = new[] { Faction.A, Faction.R, Faction.H }
				.Select(f => new FactionInfo { faction = f, title = new JLang.Data("Team " + f, f + "팀"), color = f == Faction.A ? new Color(0.2f, 0.4f, 1f, 1f) : Color.red }).ToList();
			var curves = root.AddComponent<ACurveManager>();
			curves.zozzz = Curve(0, 1, 0, 0, 0); curves.zzhoo = Curve(0, 0, .5f, 1, 1); curves.zoohz = Curve(0, 1, 1, .5f, 0); curves.zhhho = Curve(0, .5f, .5f, .5f, 1);
			root.AddComponent<PoolManager>();
			return app;
		}

		/// <summary>
		/// Every list on the new pawn is empty but not null; level is 1, faction A, capacity 50.
		/// TitleLobby uses this for the ride shop's pawn.
		/// </summary>
		public static PawnS NewPawnS(string name, string path) => new PawnS
		{
			name = name, path = path, faction = Faction.A, l = 1, capacity = 50,
			masteries = new List<Mastery>(), statSs = new List<StatS>(), skins = new List<SkinS>(), thingSs = new List<SlotItemS>(),
			skillSs = new List<SlotItemS>(), thingSsOnSafe = new List<SlotItemS>(), rideSs = new List<RideS>(), buffSs = new List<BuffS>(),
			questSs = new List<QuestS>(), relations = new List<Relation>(), factionScores = new List<Reputation>(), collegues = new List<string>(),
		};

		// TitleManager: quick play opens the mode list (UiGameModeSelect)
		static void Full(Transform canvas, Button ranking, App app)
		{
			var tm = Ui("TitleManager", canvas).gameObject.AddComponent<TitleManager>();
			// The lobby pawn starts bare; TitleGear reads it from tm and gives it one slot per
			// slot type when it has none.
			var pawn = new GameObject("LobbyPawn").AddComponent<Pawn>();
			Set(tm, "pawn", pawn);
			var modes = Ui("UiGameModeSelect", canvas).gameObject.AddComponent<UiGameModeSelect>();
			modes.gameObject.SetActive(false);
			Set(modes, "titleM", tm);
			Set(modes, "p_li", ModeLi());
			// One mode per stage, with the stage's name as its path.
			Set(modes, "modes", Stages.all.Select(s => new UiGameModeSelect.Mode
			{
				mode = s.mode, isOnUse = true, stagePath = s.name,
				name = new JLang.Data(s.modeEn, s.modeKo), description = new JLang.Data(s.en, s.ko), requiredThingTypes = new List<Thing.Type>(),
			}).ToList());
			Filler.Fill(modes);
			Set(tm, "uiGameModeSelect", modes);
			// The screens are set on tm before ui.Build, and tm is filled only after it.
			var ui = new TitleUi(canvas, tm);
			Set(tm, "uiInven", ui.inven); Set(tm, "uiCharacter", ui.character); Set(tm, "uiGamble", ui.gamble); Set(tm, "uiGetGold", ui.getGold);
			ui.Build();
			Filler.Fill(tm);
			// Get reads btn_quickPlay from tm, so this wiring has to stay after Filler.Fill.
			StandIn.Wire(Get<Button>(tm, "btn_quickPlay").onClick, tm, "OnClikc_quickPlay");
			StandIn.Wire(ranking.onClick, app, "ShowLeaderBoards");
			Filler.Fill(Ui("UiGold", canvas).gameObject.AddComponent<UiGold>());
		}

		// TitleManagerSimple: nickname on first run, then the mode popup (or the stage list)
		static void Simple(Transform canvas, Button ranking, TitleManagerSimple.Type type)
		{
			Filler.Fill(Ui("UiUserProfile", canvas).gameObject.AddComponent<UiUserProfile>());
			var select = Ui("UiStageSelect", canvas).gameObject.AddComponent<UiStageSelect>();
			Set(select, "p_uiPortalLi", PortalLi());
			Filler.Fill(select, true);
			var tms = Ui("TitleManagerSimple", canvas).gameObject.AddComponent<TitleManagerSimple>();
			Set(tms, "type", type);
			// The tutorial stage is the first Tutorial-mode entry of Stages.all; First throws if
			// there is none.
			Set(tms, "tutoStage", Resources.Load<Stage>("Stages/" + Stages.all.First(s => s.mode == Stage.Mode.Tutorial).name));
			Filler.Fill(tms);
			Get<RectTransform>(tms, "rt_autoConnectPopup").gameObject.AddComponent<CanvasGroup>();
			// Choosing a stage in the list calls OnStageSelected on the simple manager.
			StandIn.Wire(select.e_onStageSelected, tms, "OnStageSelected");
			StandIn.Wire(ranking.onClick, tms, "OnClick_ranking");
			StandIn.Wire(Btn("btn_tutorial", canvas).onClick, tms, "OnClick_tutorial");
			StandIn.Wire(Btn("btn_quit", canvas).onClick, tms, "OnClick_quit");
			// With a null manager, TitleGear.Build returns at once and TitleCharacters wires the
			// change buttons to tms; TitleLobby finds this UiStageSelect and so builds the
			// portals.
			new TitleUi(canvas, null).Build();
		}

		// a row of the mode list: the button with its name, description and player count
		static GameObject ModeLi()
		{
			GameObject li = null;
			// BuildPrefabs runs the lambda, which assigns the row that is returned below.
			StandIn.BuildPrefabs(() =>
			{
				li = new GameObject("li_mode", typeof(RectTransform), typeof(Button));
				foreach (string t in new[] { "txt_name", "txt_descrition", "txt_playerCnt" }) Ui(t, li.transform, typeof(Text));
			});
			return li;
		}

		// a row of the stage list, entering its stage when clicked
		static UiPortalLi PortalLi()
		{
			UiPortalLi li = null;
			StandIn.BuildPrefabs(() =>
			{
				li = new GameObject("li_stage", typeof(RectTransform), typeof(Button)).AddComponent<UiPortalLi>();
				// There are three faction icons, and one thing-type icon per Thing.Type value.
				li.emptyFactionIcons = Enumerable.Range(0, 3).Select(i => Ui("img_faction" + i, li.transform, typeof(Image)).GetComponent<Image>()).ToArray();
				li.emptyThingTypeIcons = Enumerable.Range(0, Enum.GetValues(typeof(Thing.Type)).Length).Select(i => Ui("img_thingType" + i, li.transform, typeof(Image)).GetComponent<Image>()).ToArray();
				Filler.Fill(li);
				// A click on the row calls OnClick_enterDestination on the row itself.
				StandIn.Wire(li.GetComponent<Button>().onClick, li, "OnClick_enterDestination");
			});
			return li;
		}

		/// <summary>
		/// Keyframes are evenly spaced over 0..1: five values sit at times 0, .25, .5, .75 and 1,
		/// so Curve(0, 1, 0, 0, 0) peaks at 0.25.
		/// </summary>
		static AnimationCurve Curve(params float[] v) => new AnimationCurve(v.Select((y, i) => new Keyframe(i / (v.Length - 1f), y)).ToArray());

		static void Under(Component parent, params Component[] parts)
		{
			// SetParent with false keeps each part's local position, rotation and scale.
			foreach (Component p in parts) p.transform.SetParent(parent.transform, false);
		}

	}
}
