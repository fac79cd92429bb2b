using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static Host.Kit;

namespace Host
{
	// What a player meets besides the fight (J24 interactions, J25 quests, J29 chat): a village in the village stage ("Stages/village",
	// team death match rules without bots; north-east of the spawn line) with an interactable of each kind (boarding
	// is the jeep's door in StageHazards), the elder who gives a quest and chats, the smith, herbs, a scarecrow, a locked shed and
	// its key and a ladder onto a roof; the quest UI, the interact button and the chat's input field.
	public static class StageWorld
	{
		public const string StageName = "village";
		// the village: where its things stand (y is the foot, or the middle of a thing at eye height)
		public static readonly Vector3 elder = new Vector3(20f, 0f, 25f), smith = new Vector3(26f, 0f, 25f), well = new Vector3(10f, 0f, 32f),
			herb0 = new Vector3(13f, 1.35f, 35f), herb1 = new Vector3(14f, 1.35f, 35f), key = new Vector3(15.5f, 1.35f, 35f), crate = new Vector3(17f, 1.4f, 35f),
			notice = new Vector3(18.5f, 1.4f, 35f), valve = new Vector3(20f, 1.4f, 35f), lampSwitch = new Vector3(21.5f, 1.4f, 35f), flickerSwitch = new Vector3(22.5f, 1.4f, 35f),
			lever = new Vector3(24f, 1.4f, 35f), ammoBox = new Vector3(25.5f, 1.4f, 35f), ladder = new Vector3(30.5f, 0f, 33.5f), scarecrow = new Vector3(28f, 0f, 41f),
			door = new Vector3(19.4f, 0f, 43f);
		public const int KeyCode = 7, InteractLayer = 20;
		public const float RoofTop = 4f;

		// the village's own items (the herbs the quest gathers, the shed's key) and the scarecrow the quest has destroyed; the
		// climb and the top exit of a human body's ladder clips (root motion); the village in the stage prefab
		public static void Register()
		{
			StandIn.BuildPrefabs(() =>
			{
				Thing herb = Item("herb", "Healing herb", "약초", R(StatType.Mass, 0.05f));
				herb.canStack = true;
				Item("key_shed", "Shed key", "창고 열쇠", R(StatType.Mass, 0.05f)).s.datas.Add(new ActorData { type = ActorData.Type.Keycode, v = KeyCode });
				Scarecrow();
				foreach (string p in Prefabs.pawnPaths)
				{
					Animator anim = Resources.Load<PawnHuman>(p).anim;
					StandIn.SetRootMotion(anim, "LadderStay", new Vector3(0f, 1.5f, 0f), "moveY", true);
					StandIn.SetRootMotion(anim, "TopExit", new Vector3(0f, 0.3f, 1.5f));
				}
				Village(Resources.Load<Stage>("Stages/" + StageName));
			});
		}

		static void Village(Stage stage)
		{
			stage.isSpawnBots = false; // a stage of its own: no bots come to shoot the walker
			Transform root = new GameObject("village").transform;
			root.SetParent(stage.transform, false);

			Interactable elderNpc = Npc(root, "Elder", elder, 180f,
				new Interaction.Talk { overridedTitle = new JLang.Data("Greet", "인사하기"), dials = Lines(("Welcome to our village, traveller.", "우리 마을에 온 것을 환영하네, 나그네.")) },
				new Interaction.TalkRandom { dials = Lines(("The nights grow cold.", "밤이 점점 추워지는군."), ("Mind the scarecrow, it scares nobody.", "허수아비는 아무도 겁주지 못한다네.")) });
			Set(elderNpc.gameObject.AddComponent<PawnNpc>(), "fullName", new JLang.Data("Elder", "장로"), "msgss", new List<List<JLang.Data>>
			{
				new List<JLang.Data> { new JLang.Data("Anyone seen my herbs?", "내 약초 본 사람?") },
				new List<JLang.Data> { new JLang.Data("The well ran dry again.", "우물이 또 말랐어.") },
			}, "chatType", ChatType.Nearby, "interval", 12f, "initAniName", "Idle");
			Npc(root, "Smith", smith, 180f,
				new Interaction.Talk { overridedTitle = new JLang.Data("Chat", "잡담하기"), dials = Lines(("Need something forged? Come back later.", "뭘 만들어 줄까? 나중에 다시 오게.")) });
			Transform wellTr = Marker(root, "well", well);

			Block(root, "shelf", new Vector3(herb0.x + 7f, 0.55f, 35.2f), new Vector3(15f, 1.1f, 0.6f));
			Thing[] herbs = { Place(root, Resources.Load<Thing>("herb"), herb0), Place(root, Resources.Load<Thing>("herb"), herb1) };
			Thing keyThing = Place(root, Resources.Load<Thing>("key_shed"), key);
			foreach (Thing t in herbs.Append(keyThing)) Interactable(t.gameObject, 0.3f, Take(t));

			var crateRg = Block(root, "crate_wood", crate, new Vector3(0.5f, 0.5f, 0.5f)).gameObject.AddComponent<Rigidbody>();
			crateRg.isKinematic = true;
			Interactable(crateRg.gameObject, 0f, new Interaction.Hold { offsetFromCam = 2f });
			Interactable(Block(root, "board_notice", notice, new Vector3(0.8f, 0.6f, 0.1f)).gameObject, 0f, new Interaction.Investigate { requiredTime = 1.5f });
			Interactable(Block(root, "valve_steam", valve, new Vector3(0.4f, 0.4f, 0.2f)).gameObject, 0f, new Interaction.Serise { requiredTime = 0.5f, itrs = new Interaction[0] });

			Transform lamp = Block(root, "lamp_post", new Vector3(lampSwitch.x, 1.5f, 37f), new Vector3(0.2f, 3f, 0.2f));
			var light = new GameObject("lamp_light", typeof(Light)).AddComponent<PointLightFliker>();
			light.transform.SetParent(lamp, false);
			light.transform.localPosition = new Vector3(0f, 1.6f, 0f);
			Interactable(Block(root, "switch_lamp", lampSwitch, new Vector3(0.3f, 0.4f, 0.1f)).gameObject, 0f,
				new Interaction.ToggleGameobjects { requiredTime = 0.3f, gos = new[] { light.gameObject }, isOn = true });
			Interactable(Block(root, "switch_flicker", flickerSwitch, new Vector3(0.3f, 0.4f, 0.1f)).gameObject, 0f,
				new Interaction.ToggleMonobehaviors { requiredTime = 0.3f, mbs = new MonoBehaviour[] { light }, isOn = true });
			GameObject bars = Block(root, "gate_bars", new Vector3(lever.x, 1.5f, 39f), new Vector3(3f, 3f, 0.2f)).gameObject;
			var gate = new Interaction.ToggleUnityEvent { requiredTime = 0.5f, e_onOn = new UnityEvent<Interactable>(), e_onOff = new UnityEvent<Interactable>() };
			StandIn.Wire(gate.e_onOn, bars, "SetActive", false);
			StandIn.Wire(gate.e_onOff, bars, "SetActive", true);
			Interactable(Block(root, "lever_gate", lever, new Vector3(0.2f, 0.5f, 0.2f)).gameObject, 0f, gate);

			Transform ammo = Block(root, "box_ammo", ammoBox, new Vector3(0.6f, 0.4f, 0.4f));
			var container = ammo.gameObject.AddComponent<Container>();
			container.type = Container.Type.NoNetAmmoRefill;
			container.isNetSync = false;
			container.thingInfos = new List<ThingInfo>();
			container.thingSs = new List<SlotItemS>();
			container.fullName = new JLang.Data("Ammo box", "탄약 상자");
			Interactable(ammo.gameObject, 0f, new Interaction.Action { requiredTime = 1f, overridedTitle = new JLang.Data("Refill ammo", "탄약 보충") });

			Instantiate(Resources.Load<Destroyable>("scarecrow"), root, scarecrow, 180f);
			Door(root);
			Ladder(root);

			Quest(root, elderNpc, wellTr);
		}

		// the elder's quest: reach the well, talk to the smith, gather two herbs, destroy the scarecrow, bring the herbs to the elder
		static void Quest(Transform root, Interactable caster, Transform wellTr)
		{
			var quest = new GameObject("quest_herbs").AddComponent<Quest>();
			quest.transform.SetParent(root, false);
			quest.id = 1;
			Thing herb = Resources.Load<Thing>("herb");
			quest.info = new Quest.Info
			{
				casterName = caster.name,
				title = new JLang.Data("Herbs for the elder", "장로의 약초"),
				description = new JLang.LongData("The elder needs healing herbs. Help him out.", "장로에게 약초가 필요합니다. 도와주세요."),
				resultTitle = new JLang.Data("Quest complete", "퀘스트 완료"),
				resultDescription = new JLang.LongData("The elder thanks you.", "장로가 고마워합니다."),
				dials = Lines(("My old bones ache. Could you fetch me some herbs?", "뼈마디가 쑤시는군. 약초 좀 구해다 주겠나?"), ("Start at the old well, the smith knows where they grow.", "오래된 우물부터 가 보게. 대장장이가 약초 자리를 안다네.")),
				dials_onIng = Lines(("Any luck with the herbs?", "약초는 구했나?")),
				condition = new Requirement(),
				reward = new Reward { gold = 150f, exp = 120f, thingInfos = new List<ThingInfo> { new ThingInfo { thing = Resources.Load<Thing>("ammo_556"), lv = 1, quantity = 30 } } },
			};
			quest.steps = new List<QuestStep>
			{
				new QuestStep.MoveTo { title = new JLang.Data("Go to the old well", "오래된 우물로 가기"), description = new JLang.LongData("Go to the old well.", "오래된 우물로 가세요."),
					dials = Lines(("The well is dry. The smith lives nearby.", "우물이 말라 있다. 근처에 대장장이가 산다.")),
					datas = new List<QuestStep.MoveTo.Data> { new QuestStep.MoveTo.Data { tr = wellTr, radius = 3f } } },
				new QuestStep.TalkTo { title = new JLang.Data("Ask the smith", "대장장이에게 묻기"),
					datas = new List<QuestStep.TalkTo.Data> { new QuestStep.TalkTo.Data { actorName = "Smith", dials = Lines(("Herbs? On the shelf by the shed. Mind the scarecrow.", "약초? 창고 옆 선반에 있지. 허수아비를 조심하게.")) } } },
				new QuestStep.Gather { title = new JLang.Data("Gather herbs", "약초 모으기"),
					datas = new List<QuestStep.Gather.Data> { new QuestStep.Gather.Data { thing = herb, targetCnt = 2 } } },
				new QuestStep.Kill { title = new JLang.Data("Destroy the scarecrow", "허수아비 부수기"),
					datas = new List<QuestStep.Kill.Data> { new QuestStep.Kill.Data { actor = Resources.Load<Destroyable>("scarecrow"), targetCnt = 1 } } },
				new QuestStep.SendTo { title = new JLang.Data("Bring the herbs to the elder", "장로에게 약초 전하기"),
					datas = new List<QuestStep.SendTo.Data> { new QuestStep.SendTo.Data { to = caster.name, thing = herb, targetCnt = 2 } } },
			};
		}

		// a person: an interactable body (capsule) on the interaction layer with an animator, facing the yaw
		static Interactable Npc(Transform root, string name, Vector3 at, float yaw, params Interaction[] interactions)
		{
			var go = new GameObject(name, typeof(CapsuleCollider), typeof(Animator));
			go.transform.SetParent(root, false);
			go.transform.localPosition = at;
			go.transform.localRotation = Quaternion.Euler(0f, yaw, 0f);
			var capsule = go.GetComponent<CapsuleCollider>();
			capsule.height = 1.8f; capsule.radius = 0.35f; capsule.center = new Vector3(0f, 0.9f, 0f);
			return Interactable(go, 0f, interactions);
		}

		// on the interaction layer, with a box of that size where it has no collider
		static Interactable Interactable(GameObject go, float box, params Interaction[] interactions)
		{
			go.layer = InteractLayer;
			if (box > 0f) go.AddComponent<BoxCollider>().size = Vector3.one * box;
			var i = go.AddComponent<Interactable>();
			i.interactions = interactions.ToList();
			return i;
		}

		static Interaction.Take Take(Thing t) => Set(new Interaction.Take { requiredTime = 0.5f }, "thing", t);

		// the shed: a door on its hinge, locked with the key (keycode), turning open and shut
		static void Door(Transform root)
		{
			var go = new GameObject("door_shed", typeof(BoxCollider), typeof(AudioSource));
			go.transform.SetParent(root, false);
			go.transform.localPosition = door;
			go.layer = InteractLayer;
			var box = go.GetComponent<BoxCollider>();
			box.center = new Vector3(0.6f, 1.1f, 0f); box.size = new Vector3(1.2f, 2.2f, 0.1f);
			var d = go.AddComponent<InteractalbeTranslate>();
			d.isRotate = true; d.angA = Vector3.zero; d.angB = new Vector3(0f, -100f, 0f);
			d.canLock = true;
			Set(d, "keycode", (float)KeyCode, "password", "", "dials_locked", Lines(("It's locked. The key must be somewhere in the village.", "잠겨 있다. 열쇠가 마을 어딘가에 있을 것이다.")));
			d.ac_onInteract = Resources.Load<AudioClip>("Sounds/doorOpen");
			d.interactions = new List<Interaction>();
		}

		// a ladder up the south face of a roof (4 m): the foot where a climber stands facing it, its lowest rung 0.3 m up (the way
		// down ends there, before the body's landing check, 0.2 m over the ground, would take the climb's animation); the top a body's
		// height (1.7 m) over the roof's edge, so the climb ends with the feet at the roof and the top exit steps onto it
		static void Ladder(Transform root)
		{
			Block(root, "roof", new Vector3(ladder.x, RoofTop / 2f, ladder.z + 3f), new Vector3(5f, RoofTop, 5f));
			var go = Block(root, "ladder", ladder + new Vector3(0f, RoofTop / 2f, 0.4f), new Vector3(0.8f, RoofTop, 0.1f)).gameObject;
			go.layer = InteractLayer;
			var l = go.AddComponent<Ladder>();
			l.down = Marker(root, "ladder_down", ladder + Vector3.up * 0.3f);
			l.up = Marker(root, "ladder_up", new Vector3(ladder.x, RoofTop + 1.7f, ladder.z + 0.5f));
		}

		// the scarecrow: a destructible target on the hit box layer, marked as an objective
		static void Scarecrow()
		{
			var go = new GameObject("scarecrow", typeof(BoxCollider));
			go.layer = Prefabs.HitBoxLayer;
			var box = go.GetComponent<BoxCollider>();
			box.center = new Vector3(0f, 0.9f, 0f); box.size = new Vector3(1.6f, 1.8f, 0.4f); // arms spread
			var mark = go.AddComponent<UiMarkController>();
			mark.type = UiMark.Type.Objective; mark.markOffsetY = 2f;
			var d = go.AddComponent<Destroyable>();
			d.tr = go.transform;
			d.path = "scarecrow";
			d.fullName = new JLang.Data("Scarecrow", "허수아비");
			d.hp = new StatS { t = StatType.Hp, c = 40f, m = 40f, i = 40f };
			Set(d, "destroyedGos", new GameObject[0]);
			StandIn.RegisterResource("scarecrow", d);
		}

		// a village item: a thing with its saved state (level 1, one of it, its weight) at its path
		static Thing Item(string name, string en, string ko, params StatR[] stats)
		{
			var go = new GameObject(name);
			var t = go.AddComponent<Thing>();
			t.tr = go.transform;
			t.path = name;
			t.fullName = new JLang.Data(en, ko);
			t.description = new JLang.LongData(en, ko);
			t.icon = Resources.Load<Sprite>("Icons/" + name);
			t.uiAd = Resources.Load<Thing>("armor_vest").uiAd;
			t.type = Thing.Type.None;
			t.slotType = Slot.Type.Utility;
			t.packUnit = 1;
			t.statRs = stats.ToList();
			t.s = new SlotItemS
			{
				path = name, skinS = new SkinS { na = name, gr = 0, l = 1, q = 1 }, l = 1, q = 1, price = new StatS { c = 5f, i = 5f, m = 5f },
				statSs = stats.Select(r => new StatS { t = r.t, i = r.i, m = r.i, c = r.i, l = 1, r = r }).ToList(), datas = new List<ActorData>(), socketeds = new List<string>(), subSiSlot = new List<int>(),
			};
			StandIn.RegisterResource(name, t);
			return t;
		}

		static StatR R(StatType t, float i) => new StatR { t = t, i = i };

		static T Place<T>(Transform root, T prefab, Vector3 at) where T : Component => Instantiate(prefab, root, at, 0f);

		static T Instantiate<T>(T prefab, Transform root, Vector3 at, float yaw) where T : Component
		{
			T c = UnityEngine.Object.Instantiate(prefab, root);
			c.name = prefab.name;
			c.transform.localPosition = at;
			c.transform.localRotation = Quaternion.Euler(0f, yaw, 0f);
			return c;
		}

		static Transform Block(Transform parent, string name, Vector3 at, Vector3 size)
		{
			var go = new GameObject(name, typeof(BoxCollider));
			go.transform.SetParent(parent, false);
			go.transform.position = at;
			go.GetComponent<BoxCollider>().size = size;
			return go.transform;
		}

		static Transform Marker(Transform parent, string name, Vector3 at)
		{
			var t = new GameObject(name).transform;
			t.SetParent(parent, false);
			t.localPosition = at;
			return t;
		}

		static List<JLang.LongData> Lines(params (string en, string ko)[] lines) => lines.Select(l => new JLang.LongData(l.en, l.ko)).ToList();

		// ---- the stage scene: the quest UI, the marks a quest and an objective show, the interact button, the chat's input
		internal static void Build(Stages.Info info, Transform canvas)
		{
			var control = canvas.GetComponentInChildren<UiControl>();
			Set(control, "checkInteractable", true);
			GameObject interact = control.r.btn_interact;
			interact.transform.SetParent(control.r.pn_ctrl.transform, false);
			StandIn.Wire((interact.GetComponent<Button>() ?? interact.AddComponent<Button>()).onClick, control, "OnClick_interact");
			Label(interact.transform, "Interact", "상호작용");
			interact.SetActive(false);

			var chat = canvas.GetComponentInChildren<ChatManager>();
			var styles = (Dictionary<ChatType, ChatStyle>)Get(chat, "styles");
			styles[ChatType.Nearby].nameColor = new Color(0.4f, 1f, 0.4f, 1f);
			styles[ChatType.Room].nameColor = new Color(0.4f, 0.8f, 1f, 1f);
			var input = Ui("if_chat", chat.transform, typeof(InputField)).GetComponent<InputField>();
			StandIn.Wire(input.onEndEdit, chat, "OnEndEdit");

			if (info.name != StageName) return;
			// every spawn root faces north, towards the trading post and the village (the yard lies behind)
			foreach (Transform root in UnityEngine.Object.FindObjectOfType<SceneBase>().spawnRoots.Values.SelectMany(r => r)) root.rotation = Quaternion.identity;
			// its round lasts an hour, time to walk to everything
			Get<Dictionary<Stage.Mode, List<GameManager.StateInfo>>>(UnityEngine.Object.FindObjectOfType<GameManager>(), "stateInfos")[info.mode][0].duration = 3600f;
			var marks = canvas.GetComponentInChildren<UiMarkManager>();
			marks.uiMarkPrefabs[UiMark.Type.Quest] = Mark("uiMark_quest");
			marks.uiMarkPrefabs[UiMark.Type.QuestStarted] = Mark("uiMark_questStarted");
			marks.uiMarkPrefabs[UiMark.Type.Objective] = Mark("uiMark_objective");
			UiQuest(canvas);
		}

		// the quest popup (receive and complete, with its rewards), the step banner and the journal rows
		static void UiQuest(Transform canvas)
		{
			Transform ui = Ui("UiQuest", canvas);
			var q = ui.gameObject.AddComponent<UiQuest>();
			Transform popup = Ui("rtr_questReceivePopup", ui), rewards = Ui("root_rewards", popup), info = Ui("cg_questInfo", ui, typeof(CanvasGroup));
			var r = new UiQuest.R
			{
				rtr_questReceivePopup = (RectTransform)popup,
				txt_questTitle = Text("txt_questTitle", popup), txt_questDescription = Text("txt_questDescription", popup), root_rewards = rewards,
				iconTr_gold = Reward("iconTr_gold", rewards), iconTr_exp = Reward("iconTr_exp", rewards),
				iconTr_things = Enumerable.Range(0, 3).Select(i => Reward("iconTr_thing" + i, rewards, "txt_lv", "txt_name")).ToArray(),
				btn_questRecieveCancel = Ui("btn_questRecieveCancel", popup, typeof(Button)).GetComponent<Button>(),
				root_questInfo = Ui("root_questInfo", ui), cg_questInfo = info.GetComponent<CanvasGroup>(),
				img_stepBg = Ui("img_stepBg", info, typeof(Image)).GetComponent<Image>(), txt_stepTitle = Text("txt_stepTitle", info), txt_stepDescription = Text("txt_stepDescription", info),
			};
			Label(r.btn_questRecieveCancel.transform, "Decline", "거절");
			StandIn.Wire(r.btn_questRecieveCancel.onClick, q, "OnClick_cancleQuest");
			var ok = Ui("btn_questRecieve", popup, typeof(Button));
			Label(ok, "OK", "확인");
			StandIn.Wire(ok.GetComponent<Button>().onClick, q, "OnClick_recieveQuest");
			Set(q, "r", r);

			// the journal's rows sit in the character screen's journal where the inventory has one
			var player = canvas.GetComponentInChildren<UiPlayer>(true);
			Transform journal = player != null && Get(player, "r") is object pr && Get(pr, "root_journal") is GameObject j ? j.transform : ui;
			Set(q, "uiQuestLiRoot", Ui("root_questLis", journal));
			GameObject li = null;
			StandIn.BuildPrefabs(() =>
			{
				li = new GameObject("li_quest", typeof(RectTransform));
				Text("txt_quest", li.transform);
				Ui("btn_quest", li.transform, typeof(Button));
			});
			Set(q, "p_uiQuestLi", li);
		}

		static Transform Reward(string name, Transform parent, params string[] more)
		{
			Transform t = Ui(name, parent);
			Ui("img_icon", t, typeof(Image));
			foreach (string m in more.Append("txt_quantity")) Text(m, t);
			return t;
		}

		// a mark over a quest giver or an objective: its name and icon, shown always
		static UiMark Mark(string name)
		{
			UiMark mark = null;
			StandIn.BuildPrefabs(() =>
			{
				mark = new GameObject(name, typeof(RectTransform)).AddComponent<UiMark>();
				Transform root = Ui("uiRootGo", mark.transform, typeof(CanvasGroup));
				Set(mark, "uiRootGo", root.gameObject, "isShownAlways", true, "isShownInOffLOS", true,
					"txt_targetName", Text("txt_targetName", root), "img_icon", Ui("img_icon", root, typeof(Image)).GetComponent<Image>(),
					"img_hpBar", Ui("img_hpBar", root, typeof(Image)).GetComponent<Image>(), "tr_normalMark", Ui("tr_normalMark", root), "tr_dirMark", Ui("tr_dirMark", root));
			});
			return mark;
		}

		static void Label(Transform t, string en, string ko) => Text("txt_label", t).text = JLang.Get(en, ko);

		static T Set<T>(T o, params object[] fieldsAndValues)
		{
			for (int i = 0; i < fieldsAndValues.Length; i += 2) Field(o, (string)fieldsAndValues[i]).SetValue(o, fieldsAndValues[i + 1]);
			return o;
		}
	}
}
