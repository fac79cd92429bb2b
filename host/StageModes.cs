using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using static Host.Kit;

namespace Host
{
	// The stage modes besides team death match: what each mode's stage prefab carries (Register) and what its scene holds (Build).
	// Battle royale: loot boxes the SceneReseter fills, the knife the SlotItemReseter hands out, the safe zone and its compass.
	// Waves and relic defence: the creature "Creatures/ghoul" in waves; the relics the creatures go for, with the mini quest that guards them.
	// Tutorial: the training loadout, training targets (Destroyable) and the stage quest to destroy them, and the stage clear board.
	// Race: the waiting list the local ride is made through and the race ranking.
	static class StageModes
	{
		public const string Creature = "Creatures/ghoul", Box = "Containers/box_wood", Target = "target_dummy", RelicStage = "relic_ruins";

		public static void Register()
		{
			StandIn.BuildPrefabs(() =>
			{
				Shot spit = Spit();
				Ghoul(spit);
				LootBox();
				BattleRoyal(Stage("br_island"));
				Waves(Stage("wave_camp"), (2, 1), (3, 2));
				Relics(Stage(RelicStage));
				Tutorial(Stage("tuto_base"));
			});
		}

		static Stage Stage(string name) => Resources.Load<Stage>("Stages/" + name);
		static T Item<T>(string name) where T : UnityEngine.Object => Resources.Load<T>(name);

		public static void Build(Stages.Info info, Transform canvas)
		{
			// the pool of dead creatures, a serialized list (which Unity never leaves null)
			UnityEngine.Object.FindObjectOfType<GameManager>().deadCreatures = new List<Controllable>();
			if (info.mode == global::Stage.Mode.BattleRoyal) BattleRoyalScene(canvas);
			if (info.mode == global::Stage.Mode.Race) RaceScene(canvas);
			if (info.mode == global::Stage.Mode.Tutorial) { StageClear(canvas); StageQuest(canvas); Marks(canvas, UiMark.Type.Object); }
			if (info.name == RelicStage) Marks(canvas, UiMark.Type.Objective);
		}

		// ---- battle royale ----

		// the loot the boxes are filled with each round, split into stacks, and the knife every player starts with
		static void BattleRoyal(Stage stage)
		{
			var reseter = Child(stage.transform, "sceneReseter", Vector3.zero).gameObject.AddComponent<SceneReseter>();
			reseter.gameObject.SetActive(false);
			Set(reseter, "thingInfos", new List<ThingInfo>
			{
				Loot("rifle_m4", 1, 1), Loot("pistol_p9", 2, 1), Loot("ammo_556", 90, 30), Loot("ammo_9mm", 24, 12), Loot("grenade_frag", 2, 1), Loot("armor_vest", 1, 1),
			});
			Set(stage, "sceneReseter", reseter);
			Set(stage, "siReseter", Loadout(stage, ("knife_combat", 1, 2, 0)));
		}

		static ThingInfo Loot(string item, int quantity, int divide) => new ThingInfo { thing = Item<Thing>(item), lv = 1, quantity = quantity, quantityDivide = divide };

		// the items a player is given in this stage instead of the profile's: (item, quantity, slot, shortcut button)
		static SlotItemReseter Loadout(Stage stage, params (string item, int q, int slot, int btn)[] items)
		{
			var reseter = Child(stage.transform, "siReseter", Vector3.zero).gameObject.AddComponent<SlotItemReseter>();
			Set(reseter, "infos", items.Select(i => new SlotItemReseter.Info { si = Item<SlotItem>(i.item), qunatity = i.q, lv = 1, uiSlotIdx = i.slot, btnIdx = i.btn }).ToList());
			return reseter;
		}

		// a wooden loot box: networked, its contents given as instantiation data; opened through its interactable (as high as the
		// eyes, which look for it) into a trade as the locker is
		static void LootBox()
		{
			var go = new GameObject("box_wood", typeof(PhotonView), typeof(BoxCollider));
			go.GetComponent<BoxCollider>().center = new Vector3(0f, 0.5f, 0f);
			var box = go.AddComponent<Container>();
			box.path = Box;
			box.fullName = new JLang.Data("Wooden box", "나무 상자");
			box.thingSs = new List<SlotItemS>();
			box.thingInfos = new List<ThingInfo>();
			var itr = Child(go.transform, "itr", new Vector3(0f, 0.8f, 0f)).gameObject.AddComponent<Interactable>();
			itr.interactions = new List<Interaction> { new Interaction.Action { requiredTime = 0.5f, overridedTitle = new JLang.Data("Open", "열기") } };
			itr.gameObject.layer = 20;
			var reach = itr.gameObject.AddComponent<BoxCollider>();
			reach.size = new Vector3(1f, 1.6f, 1f);
			reach.isTrigger = true;
			StandIn.RegisterResource(Box, box);
		}

		// the spawn screen, the safe zone with the compass it turns on, and the places of the loot boxes (SceneBase.sceneActors)
		static void BattleRoyalScene(Transform canvas)
		{
			var sceneBase = UnityEngine.Object.FindObjectOfType<SceneBase>();
			var compass = Filler.Fill(Ui("UiCompass", canvas).gameObject.AddComponent<UiCompass>(), true);
			var zone = new GameObject("SaftyZone").AddComponent<SaftyZone>();
			Set(zone, "uiCompass", compass);
			Set(sceneBase, "saftyZone", zone);
			Set(sceneBase, "screen", new GameObject("screen").transform);

			Transform places = Child(sceneBase.transform, "sceneActors", Vector3.zero);
			places.gameObject.SetActive(false);
			Set(sceneBase, "sceneActorsRoot", places);
			sceneBase.sceneActors = new[] { new Vector3(-40f, 0f, 8f), new Vector3(-20f, 0f, -8f), new Vector3(-30f, 0f, 20f), new Vector3(-45f, 0f, -15f) }.Select((p, i) =>
			{
				var c = new GameObject("box" + i).AddComponent<Container>();
				c.transform.SetParent(places, false);
				c.transform.position = p;
				c.path = Box;
				c.thingSs = new List<SlotItemS>();
				return (Actor)c;
			}).ToList();
		}

		// ---- waves and relics ----

		// a creature: rigidbody, capsule on the pawn layer, a body that trails it with an animator and the hit boxes shots find, a mark,
		// the point it spits from; it wanders, chases the closest enemy (or a relic) and spits at it
		static PawnCreature Ghoul(Shot spit)
		{
			var go = new GameObject("ghoul", typeof(Rigidbody), typeof(CapsuleCollider), typeof(PhotonView), typeof(AudioSource));
			go.layer = Prefabs.PawnLayer;
			var capsule = go.GetComponent<CapsuleCollider>();
			capsule.height = 1.6f; capsule.radius = 0.4f; capsule.center = new Vector3(0f, 0.8f, 0f);
			var bodyGo = new GameObject("body", typeof(Animator));
			bodyGo.transform.SetParent(go.transform, false);
			var body = bodyGo.AddComponent<BodyCreature>();
			body.tr = bodyGo.transform;
			Child(bodyGo.transform, "mesh", Vector3.zero).gameObject.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material((Shader)null) { name = "mat_ghoul" } };
			var hitBox = Child(bodyGo.transform, "hitBox", new Vector3(0f, 0.8f, 0f)).gameObject;
			hitBox.layer = Prefabs.HitBoxLayer;
			var hbRg = hitBox.AddComponent<Rigidbody>(); hbRg.isKinematic = true; hbRg.useGravity = false;
			var box = hitBox.AddComponent<BoxCollider>(); box.size = new Vector3(0.8f, 1.6f, 0.6f); box.isTrigger = true;
			hitBox.AddComponent<ActorHitBox>();
			var mark = Child(go.transform, "uiMark", Vector3.zero).gameObject.AddComponent<UiMarkController>();
			mark.markOffsetY = 1.9f;

			var ghoul = go.AddComponent<PawnCreature>();
			ghoul.path = Creature;
			ghoul.fullName = new JLang.Data("Ghoul", "구울");
			ghoul.description = new JLang.LongData("It spits acid at whatever it hunts.", "사냥감에게 산성액을 뱉습니다.");
			ghoul.icon = Resources.Load<Sprite>("Icons/ghoul");
			ghoul.centerOffset = new Vector3(0f, 0.8f, 0f);
			ghoul.body = body;
			ghoul.anim = bodyGo.GetComponent<Animator>();
			ghoul.aSource = go.GetComponent<AudioSource>();
			ghoul.statRs = new List<StatR> { new StatR { t = StatType.Hp, i = 60f, f = 10f }, new StatR { t = StatType.Power, i = 1f, f = 0.1f } };
			ghoul.slots = new List<Slot>();
			ghoul.btnThings = new List<Thing> { null };
			ghoul.s = new PawnS { name = "Ghoul", path = Creature, faction = Faction.H, statSs = new List<StatS>(), skins = new List<SkinS>(), thingSs = new List<SlotItemS>() };
			Set(ghoul, "detectMode", Detector.Mode.ClosestInExposedCtrls);
			Set(ghoul, "attacks", new[] { new PawnCreature.Attack
			{
				ani = "spit", attackDist = 8f, chance = 1f, dmg = 8f, rayDelay = 0.4f, endDelay = 1.2f,
				firePos = Child(go.transform, "firePos", new Vector3(0f, 1f, 0.7f)), p_shot = spit,
			} });
			JMethod.ChangeTagsRecursively(go.transform, "H");
			StandIn.RegisterResource(Creature, ghoul);
			return ghoul;
		}

		// the creature's spit: a slow projectile that hits the ground, hit boxes and relics (layer 20)
		static Shot Spit()
		{
			var shot = new GameObject("shot_spit").AddComponent<Shot>();
			Set(shot, "lMask", (LayerMask)(1 | 1 << Prefabs.HitBoxLayer | 1 << RelicLayer));
			return shot;
		}

		// survive the waves: each wave (total creatures, at most in the scene at once) of ghouls up to level 2, one a second
		static void Waves(Stage stage, params (int total, int atOnce)[] waves)
		{
			stage.objective = global::Stage.Objective.SurviveInRound;
			stage.waves = waves.Select(w => new Wave
			{
				spawnInterval = 1f,
				creatures = new List<Wave.Creature> { new Wave.Creature { path = Creature, maxLv = 3, maxCntInScene = w.atOnce, totalCnt = w.total } },
			}).ToList();
		}

		public const int RelicLayer = 20;

		// defend the relics: two relics of the blue team near its spawn, the creatures' target; the mini quest follows them
		static void Relics(Stage stage)
		{
			Waves(stage, (3, 3), (4, 2));
			stage.objective = global::Stage.Objective.DefenseRelic;
			stage.relics = new Dictionary<string, List<Relic>> { { "A", new[] { new Vector3(-22f, 0f, -5f), new Vector3(-22f, 0f, 5f) }.Select((p, i) => Relic(stage.transform, i, p)).ToList() } };
			stage.miniQuests = new List<MiniQuest> { new MiniQuest.ProtectRelic { faction = Faction.A } };
		}

		static Relic Relic(Transform parent, int idx, Vector3 at)
		{
			Transform t = Child(parent, "relic" + idx, at);
			t.gameObject.tag = "A";
			t.gameObject.layer = RelicLayer;
			var col = t.gameObject.AddComponent<BoxCollider>();
			col.size = new Vector3(1.5f, 2f, 1.5f); col.center = new Vector3(0f, 1f, 0f);
			var mark = t.gameObject.AddComponent<UiMarkController>();
			mark.type = UiMark.Type.Objective; mark.markOffsetY = 2.5f;
			var relic = t.gameObject.AddComponent<Relic>();
			relic.fullName = new JLang.Data("Relic", "유물");
			relic.icon = Resources.Load<Sprite>("Icons/relic");
			relic.hp = new StatS { t = StatType.Hp, c = 200f };
			Set(relic, "destroyedGos", new GameObject[0]);
			return relic;
		}

		// ---- tutorial: the training loadout, targets and the stage quest ----

		static void Tutorial(Stage stage)
		{
			Set(stage, "siReseter", Loadout(stage, ("pistol_p9", 1, 1, 0), ("knife_combat", 1, 2, -1)));
			var debris = new GameObject("debris_wood", typeof(Rigidbody), typeof(BoxCollider)).transform;
			debris.GetComponent<BoxCollider>().size = Vector3.one * 0.2f;
			var burst = new GameObject("burst_wood", typeof(ParticleSystem)).transform;
			Destroyable target = TrainingTarget(null, 0, Vector3.zero, debris, burst);
			StandIn.RegisterResource(Target, target);
			Destroyable[] targets = new[] { new Vector3(-20f, 0f, -2f), new Vector3(-20f, 0f, 2f), new Vector3(-20f, 0f, 6f) }
				.Select((p, i) => TrainingTarget(stage.transform, i, p, debris, burst)).ToArray();
			var quest = Child(stage.transform, "stageQuest", Vector3.zero).gameObject.AddComponent<Quest>();
			quest.id = 1001;
			quest.isStageQuest = true;
			quest.info = new Quest.Info
			{
				title = new JLang.Data("Target practice", "사격 훈련"), description = new JLang.LongData("Destroy the three training targets.", "훈련용 표적 세 개를 파괴하세요."),
				resultTitle = new JLang.Data("Training complete", "훈련 완료"), resultDescription = new JLang.LongData("You are ready for the field.", "실전에 나갈 준비가 되었습니다."),
				dials = new List<JLang.LongData>(), dials_onIng = new List<JLang.LongData>(), reward = new Reward { gold = 50f, exp = 30f, thingInfos = new List<ThingInfo>() },
			};
			quest.steps = new List<QuestStep> { new QuestStep.Kill { datas = new List<QuestStep.Kill.Data> { new QuestStep.Kill.Data { actor = target, minLv = 0, targetCnt = targets.Length } } } };
			stage.stageQuest = quest;
		}

		// a training target: three looks from whole (the last) to broken (the first), the next shown as its hp falls by a third;
		// chips fly off at each step (p_onHit) and it bursts when destroyed (p_onDestroy)
		static Destroyable TrainingTarget(Transform parent, int idx, Vector3 at, Transform debris, Transform burst)
		{
			Transform t = parent ? Child(parent, "target" + idx, at) : new GameObject(Target).transform;
			t.gameObject.layer = Prefabs.HitBoxLayer;
			var col = t.gameObject.AddComponent<BoxCollider>();
			col.size = new Vector3(1f, 2f, 0.4f); col.center = new Vector3(0f, 1f, 0f);
			var mark = t.gameObject.AddComponent<UiMarkController>();
			mark.type = UiMark.Type.Object; mark.markOffsetY = 2.3f;
			var target = t.gameObject.AddComponent<Destroyable>();
			target.path = Target;
			target.fullName = new JLang.Data("Training target", "훈련용 표적");
			target.icon = Resources.Load<Sprite>("Icons/" + Target);
			target.centerOffset = new Vector3(0f, 1f, 0f);
			target.hp = new StatS { t = StatType.Hp, c = 90f };
			Set(target, "destroyedGos", new[] { "broken", "cracked", "whole" }.Select((n, i) =>
			{
				var look = Child(t, "mesh_" + n, Vector3.zero).gameObject;
				look.AddComponent<MeshRenderer>();
				look.SetActive(i == 2);
				return look;
			}).ToArray());
			Set(target, "p_onHit", debris);
			Set(target, "p_onDestroy", burst);
			return target;
		}

		// the stage clear board: one row per record, fastest first
		static void StageClear(Transform canvas)
		{
			Filler.Fill(Ui("UiStageClear", canvas).gameObject.AddComponent<UiStageClear>(), true);
		}

		// the stage quest's popup (accept, then the reward on completion) and the banner of its current step
		static void StageQuest(Transform canvas)
		{
			var ui = Ui("UiQuest", canvas).gameObject.AddComponent<UiQuest>();
			var r = new UiQuest.R();
			r.rtr_questReceivePopup = (RectTransform)Ui("rtr_questReceivePopup", ui.transform);
			Transform popup = r.rtr_questReceivePopup;
			r.txt_questTitle = Ui("txt_questTitle", popup, typeof(Text)).GetComponent<Text>();
			r.txt_questDescription = Ui("txt_questDescription", popup, typeof(Text)).GetComponent<Text>();
			r.root_rewards = Ui("root_rewards", popup);
			r.iconTr_gold = Icon("iconTr_gold", r.root_rewards);
			r.iconTr_exp = Icon("iconTr_exp", r.root_rewards);
			r.iconTr_things = new[] { Icon("iconTr_thing0", r.root_rewards, "txt_lv", "txt_name") };
			r.btn_questRecieveCancel = Ui("btn_questRecieveCancel", popup, typeof(Button)).GetComponent<Button>();
			StandIn.Wire(r.btn_questRecieveCancel.onClick, ui, "OnClick_cancleQuest");
			StandIn.Wire(Ui("btn_questRecieveOk", popup, typeof(Button)).GetComponent<Button>().onClick, ui, "OnClick_recieveQuest");
			r.cg_questInfo = Ui("cg_questInfo", ui.transform, typeof(CanvasGroup)).GetComponent<CanvasGroup>();
			r.img_stepBg = Ui("img_stepBg", r.cg_questInfo.transform, typeof(Image)).GetComponent<Image>();
			r.txt_stepTitle = Ui("txt_stepTitle", r.img_stepBg.transform, typeof(Text)).GetComponent<Text>();
			r.txt_stepDescription = Ui("txt_stepDescription", r.img_stepBg.transform, typeof(Text)).GetComponent<Text>();
			r.root_questInfo = Ui("root_questInfo", ui.transform);
			Set(ui, "r", r);
			Filler.Fill(ui);
		}

		static Transform Icon(string name, Transform parent, params string[] texts)
		{
			Transform t = Ui(name, parent);
			Ui("img_icon", t, typeof(Image));
			foreach (string txt in texts.Append("txt_quantity")) Ui(txt, t, typeof(Text));
			return t;
		}

		// ---- race ----

		// the waiting list the rides are made through, and the live ranking (one row per racer with its name)
		static void RaceScene(Transform canvas)
		{
			Filler.Fill(Ui("UiWaiting", canvas).gameObject.AddComponent<UiWaiting>(), true);
			var ranking = Ui("UiRaceRankingMini", canvas).gameObject.AddComponent<UiRaceRankingMini>();
			Transform root = Ui("liRoot", ranking.transform), li = Ui("li_racer", ranking.transform);
			Ui("txt_name", li, typeof(Text));
			Set(ranking, "liRoot", root);
			Set(ranking, "pLi", li.gameObject);
		}

		// ---- shared ----

		// the mark over objects of a type (relics, targets), shown when hit, with their name and health
		static void Marks(Transform canvas, UiMark.Type type)
		{
			var marks = canvas.GetComponentInChildren<UiMarkManager>();
			StandIn.BuildPrefabs(() =>
			{
				var mark = new GameObject("uiMark_" + type.ToString().ToLowerInvariant(), typeof(RectTransform)).AddComponent<UiMark>();
				Transform root = Ui("uiRootGo", mark.transform, typeof(CanvasGroup));
				Set(mark, "uiRootGo", root.gameObject);
				Set(mark, "isShownAlways", type == UiMark.Type.Objective);
				Set(mark, "isShownInOffLOS", type == UiMark.Type.Objective);
				Set(mark, "txt_targetName", Ui("txt_targetName", root, typeof(Text)).GetComponent<Text>());
				Set(mark, "img_icon", Ui("img_icon", root, typeof(Image)).GetComponent<Image>());
				Set(mark, "img_hpBar", Ui("img_hpBar", root, typeof(Image)).GetComponent<Image>());
				Set(mark, "tr_normalMark", Ui("tr_normalMark", root));
				Set(mark, "tr_dirMark", Ui("tr_dirMark", root));
				marks.uiMarkPrefabs[type] = mark;
			});
		}

	}
}
