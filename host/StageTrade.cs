using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using static Host.Kit;

namespace Host
{
	// J22 inventory and trade, J23 item use, buffs, skills and stats, J30 the spectator's ad buff. In every stage scene: the
	// inventory screen (UiPlayer: the equip rows, the carried things, the other side of a trade, the detail with its actions, the
	// stat list; its open and close buttons and tabs, UiPlayerInfoManager) and the buff icons. In the team death match stages: the
	// general store opened from the HUD, the spectator's buy-a-buff buttons, and the buffs the game casts; in the village stage also a
	// trading post north of the middle (a locker to loot, a repair bench, an ammo station). The items these need, and the starting skill.
	public static class StageTrade
	{
		public const string StageName = StageWorld.StageName, Skill = "skill_battlecry";
		// the trading post: the middle of each thing (a box as tall as a pawn's eyes, on the ground), its front to the south
		public static readonly Vector3 locker = new Vector3(-3f, 0.8f, 24f), bench = new Vector3(0f, 0.8f, 24f), ammoStation = new Vector3(3f, 0.8f, 24f);
		// food heals over time; the buff bought while spectating marks the killer after the respawn
		public const BuffType Heal = (BuffType)1, MarkKiller = (BuffType)2;
		const int InteractLayer = 20;

		public static void Register()
		{
			StandIn.BuildPrefabs(() =>
			{
				Eatable food = Prefabs.Item<Eatable>("food_can", "Canned food", "통조림", Thing.Type.Food, Slot.Type.Consumable, 3, 20f,
					Prefabs.R(StatType.Mass, 0.3f), Prefabs.R(StatType.CoolTime, 5f));
				food.canStack = true;
				food.buffsOnUse = new List<BuffType> { Heal };
				food.s.statSs.Get(StatType.CoolTime).c = 0f; // ready to eat
				Thing generator = Prefabs.Item<Thing>("generator", "Generator", "발전기", Thing.Type.None, Slot.Type.Utility, 1, 500f, Prefabs.R(StatType.Mass, 40f));
				Thing helmet = Prefabs.Item<Thing>("helmet_old", "Old helmet", "낡은 헬멧", Thing.Type.None, Slot.Type.Amor, 1, 60f,
					Prefabs.R(StatType.Defense, 4f, 1f), Prefabs.R(StatType.Mass, 1.2f), Prefabs.R(StatType.Condition, 100f));
				helmet.s.statSs.Get(StatType.Condition).c = 35f; // worn
				foreach (Thing t in new[] { food, generator, helmet }) Prefabs.SkinOf(t.name, t.fullName, t, Resources.Load<Transform>("SIH/" + t.name + "_v"), StatType.Mass, null);
				// a vest in its second grade, which unlocks its option
				Thing vest = Prefabs.Item<Thing>("vest_plated", "Plated vest", "판금 조끼", Thing.Type.None, Slot.Type.Amor, 1, 250f, Prefabs.R(StatType.Defense, 16f, 2f), Prefabs.R(StatType.Mass, 6f));
				vest.s.skinS.gr = 1;
				Prefabs.SkinOf(vest.name, vest.fullName, vest, Resources.Load<Transform>("SIH/" + vest.name + "_v"), StatType.Defense, Prefabs.Opt(StatType.Defense, 1.2f, Thing.Type.None));
				// a dumped thing lies where it falls
				foreach (Thing t in new[] { food, generator, helmet, vest }) t.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.4f, 0.3f, 0.4f);
				BattleCry();
			});
			// as Unity's serializer, which leaves no serializable field empty: every item has its (empty) requirement
			foreach (SlotItem i in Resources.LoadAll<SlotItem>("")) if (i.requirement == null) i.requirement = new Requirement();
		}

		// an active skill: a shout, then eight seconds to cool down
		static void BattleCry()
		{
			var go = new GameObject(Skill);
			var skill = go.AddComponent<Skill>();
			skill.tr = go.transform;
			skill.path = Skill;
			skill.fullName = new JLang.Data("Battle cry", "함성");
			skill.description = new JLang.LongData("A shout that rallies your side.", "아군의 사기를 올리는 함성.");
			skill.icon = Resources.Load<Sprite>("Icons/" + Skill);
			skill.uiAd = Resources.Load<Thing>("armor_vest").uiAd;
			skill.slotType = Slot.Type.ActiveSkill;
			StatR coolTime = Prefabs.R(StatType.CoolTime, 8f);
			skill.statRs = new List<StatR> { coolTime };
			skill.skills = new Skill.Base[] { new Skill.PlayAnimation { skill = skill, ani = "Shout" } };
			skill.requiredThingTypes = new List<Thing.Type>();
			skill.s = new SlotItemS
			{
				path = Skill, skinS = new SkinS { na = Skill, gr = 0, l = 1, q = 1 }, l = 1, q = 1, price = new StatS { c = 100f, i = 100f, m = 100f },
				statSs = new List<StatS> { new StatS { t = StatType.CoolTime, i = 8f, m = 8f, c = 0f, l = 1, r = coolTime } },
				datas = new List<ActorData>(), socketeds = new List<string>(), subSiSlot = new List<int>(),
			};
			StandIn.RegisterResource(Skill, skill);
		}

		// the first profile knows the battle cry, socketed in its main weapon
		public static void Profile(PawnS s)
		{
			s.skillSs.Add(Resources.Load<Skill>(Skill).s.Duplicate());
			s.thingSs.Find(t => t.slot == 0).socketeds.Add(Skill);
		}

		internal static void Build(Stages.Info info, Transform canvas)
		{
			Inventory(info, canvas);
			BuffIcons(canvas);
			if (info.mode != Stage.Mode.TeamDeathMatch) return;
			if (info.name == StageName) Post();
			Store(canvas);
			Spectator(canvas);
			List<Buff> buffs = GameInfo.ins.buffs;
			if (!buffs.Exists(b => b.type == Heal))
			{
				var heal = new Buff.StatValChangeOnPeriod { type = Heal, name = new JLang.Data("Hearty meal", "든든한 식사"), statType = StatType.Hp, color = new Color(0.3f, 1f, 0.4f, 1f) };
				heal.spr_icon = Resources.Load<Sprite>("Icons/buff_heal");
				Set(heal, "delV_i", 5f, "interval_i", 1f, "lCnt_i", 5f); // 5 hp a second, five times
				buffs.Add(heal);
			}
			if (!buffs.Exists(b => b.type == MarkKiller))
				buffs.Add(new Buff.ShowUiMark { type = MarkKiller, name = new JLang.Data("Revenge", "복수"), spr_icon = Resources.Load<Sprite>("Icons/buff_revenge") });
		}

		// the inventory screen (as every part of a scene, it wakes when the scene is built)
		static void Inventory(Stages.Info info, Transform canvas)
		{
			Tabs(info, canvas, Screen(canvas).r);
		}

		// the screen itself: the equip rows, the carried things, the other side, the detail with its actions, the stat list (also the
		// title's, where the lobby shows its ride)
		internal static UiPlayer Screen(Transform canvas)
		{
			Transform t = Ui("UiPlayer", canvas);
			var player = t.gameObject.AddComponent<UiPlayer>();
			player.r = new UiPlayer.R { p_itemSlot = ItemView(), p_slotLi = SlotRow() };
			Filler.Fill(player);
			UiPlayer.R r = player.r;
			Transform root = r.root.transform;
			foreach (Component c in new Component[] { r.txt_playersName, r.txt_playerGold, r.txt_playerInvenWeight, r.txt_playerSkillGold })
				c.transform.SetParent(root, false);
			foreach (GameObject g in new[] { r.root_equiped, r.root_equipedSkills, r.root_unequiped, r.root_others, r.root_craft, r.root_journal, r.root_stat })
				g.transform.SetParent(root, false);
			Under(r.root_equiped.transform, r.sr_uiSlotLis, r.root_uiSlotLis);
			r.root_uiSlotLis.SetParent(r.sr_uiSlotLis.transform, false);
			r.sr_uiSlotLis.content = (RectTransform)r.root_uiSlotLis;
			Under(r.root_equipedSkills.transform, r.sr_uiSkillLis, r.root_uiSkillLis);
			Under(r.root_others.transform, r.txt_othersName, r.txt_othersGold);
			player.uiSlots = new Dictionary<int, UiSlot> { { 1000, Area("slot_inventory", r.root_unequiped.transform, 1000) }, { 2000, Area("slot_others", r.root_others.transform, 2000) } };

			var detail = Filler.Fill(Ui("UiSlotItemDetail", root).gameObject.AddComponent<UiSlotItemDetail>());
			UiSlotItemDetail.R d = detail.r;
			Under(d.btn_buy.transform, d.txt_buyPrice);
			Under(d.btn_sell.transform, d.txt_sellPrice);
			Under(d.btn_repair.transform, d.txt_repairPrice);
			Under(d.btn_upgrade.transform, d.txt_upgradePrice);
			Under(d.btn_checkIn.transform, d.txt_checkInPrice);
			foreach (var (b, method) in new[] { (d.btn_buy, "OnClick_buy"), (d.btn_sell, "OnClick_sell"), (d.btn_dump, "OnClick_dump"), (d.btn_repair, "OnClick_repair"),
				(d.btn_upgrade, "OnClick_upgrade"), (d.btn_checkIn, "OnClick_checkIn") })
				StandIn.Wire(b.onClick, detail, method);
			StandIn.Wire(d.btn_use.onClick, player, "Use");
			d.txt_repairPrice.text = "100G";
			// the action buttons start hidden: a selected thing shows its own (ToggleBtns)
			foreach (Button b in new[] { d.btn_buy, d.btn_sell, d.btn_use, d.btn_dump, d.btn_repair, d.btn_upgrade, d.btn_checkIn, d.btn_checkOut }) b.gameObject.SetActive(false);

			var stat = Ui("UiStat", r.root_stat.transform).gameObject.AddComponent<UiStat>();
			GameObject li = null;
			StandIn.BuildPrefabs(() => li = Row(new GameObject("li_stat", typeof(RectTransform)).transform, "txt_stat", "txt_lv").gameObject);
			Ui("btn_statUp", li.transform, typeof(Button));
			stat.p_uiStatLi = li;
			Filler.Fill(stat);
			return player;
		}

		// open and close, and the tabs the open screen shows (the character's journal lists quests where the quest UI is)
		static void Tabs(Stages.Info info, Transform canvas, UiPlayer.R r)
		{
			var tabs = Ui("UiPlayerInfoManager", canvas).gameObject.AddComponent<UiPlayerInfoManager>();
			tabs.tab = Ui("tab", tabs.transform, typeof(ToggleGroup)).gameObject;
			var group = tabs.tab.GetComponent<ToggleGroup>();
			tabs.toggleAvailables = new[] { ("tgl_inventory", "Inventory", "인벤토리", true), ("tgl_craft", "Craft", "제작", false), ("tgl_skill", "Skill", "스킬", true),
				("tgl_character", "Character", "캐릭터", info.name == StageWorld.StageName) }.Select(x =>
			{
				var tg = Ui(x.Item1, tabs.tab.transform, typeof(Toggle)).GetComponent<Toggle>();
				Label(tg.transform, x.Item2, x.Item3);
				tg.isOn = x.Item1 == "tgl_inventory";
				tg.group = group;
				StandIn.Wire(tg.onValueChanged, tabs, "OnToggle_tabs", tg);
				return new UiPlayerInfoManager.ToggleInfo { toggle = tg.gameObject, isAvailable = x.Item4 };
			}).ToList();
			tabs.tab.SetActive(false);
			StandIn.Wire(Btn(r.openBtn, "Inventory", "인벤토리").onClick, tabs, "Toggle_playerInfo", true);
			StandIn.Wire(Btn(r.closeBtn, "Close", "닫기").onClick, tabs, "Toggle_playerInfo", false);
			r.closeBtn.SetActive(false);
		}

		// a thing in a slot: a button (pressing it selects it, as a drag needs) with its name first, its level, count, equipped mark and bars
		static UiSlotItem ItemView()
		{
			UiSlotItem usi = null;
			StandIn.BuildPrefabs(() =>
			{
				var go = new GameObject("usi", typeof(RectTransform), typeof(Image), typeof(Button));
				Text("txt_name", go.transform);
				usi = Filler.Fill(go.AddComponent<UiSlotItem>());
				((Text)Get(usi, "txt_equiped")).text = JLang.Get("Equipped", "장착중");
			});
			return usi;
		}

		// an equip row: the slot (its things attach under it) with its type, what it holds and its tier
		static UiSlotLi SlotRow()
		{
			UiSlotLi li = null;
			StandIn.BuildPrefabs(() =>
			{
				var go = new GameObject("li_slot", typeof(RectTransform), typeof(UiSlot));
				li = go.AddComponent<UiSlotLi>();
				li.txt_title = Text("txt_title", go.transform);
				li.txt_tpye = Text("txt_tpye", go.transform);
				li.txt_maxLv = Text("txt_maxLv", go.transform);
			});
			li.p_uiSlotItem = ItemView();
			return li;
		}

		// the carried things (1000) or the other side's (2000): one slot its things attach under
		static UiSlot Area(string name, Transform parent, int idx)
		{
			var slot = Ui(name, parent).gameObject.AddComponent<UiSlot>();
			slot.uiSlotIdx = idx;
			return slot;
		}

		// the running buffs, one icon each with the seconds left
		static void BuffIcons(Transform canvas)
		{
			var m = Ui("UiBuffManager", canvas).gameObject;
			var buffs = m.AddComponent<UiBuffManager>();
			UiBuffIcon icon = null;
			StandIn.BuildPrefabs(() => icon = Filler.Fill(new GameObject("uiBuffIcon", typeof(RectTransform)).AddComponent<UiBuffIcon>()));
			Set(buffs, "p_uiBuffIcon", icon, "root_uiBuffIcons", Ui("root_uiBuffIcons", m.transform));
		}

		// the trading post: a locker with loot, a bench to repair at, an ammo station; each used through the interact button
		static void Post()
		{
			Keep(Block("locker", locker, new Vector3(1.2f, 1.6f, 0.6f)), Container.Type.NetContainer, "Locker", "사물함", "Open", "열기",
				new ThingInfo { thing = Resources.Load<Thing>("food_can"), lv = 1, quantity = 3 }, new ThingInfo { thing = Resources.Load<Thing>("generator"), lv = 1, quantity = 1 },
				new ThingInfo { thing = Resources.Load<Thing>("helmet_old"), lv = 1, quantity = 1 });
			Block("bench_repair", bench, new Vector3(1.2f, 1.6f, 0.6f)).AddComponent<Interactable>().interactions = new List<Interaction>
			{
				new Interaction.Transaction { type = UiPlayer.Type.RepairAndUpgrade, requiredTime = 0.5f },
			};
			Keep(Block("ammo_station", ammoStation, new Vector3(1.2f, 1.6f, 0.6f)), Container.Type.NoNetAmmoRefill, "Ammo station", "탄약 보급소", "Refill ammo", "탄약 보충");
		}

		// a container kept on this client (no network copy), its contents made from the infos
		static void Keep(GameObject go, Container.Type type, string en, string ko, string actEn, string actKo, params ThingInfo[] loot)
		{
			go.AddComponent<Interactable>().interactions = new List<Interaction> { new Interaction.Action { requiredTime = 0.5f, overridedTitle = new JLang.Data(actEn, actKo) } };
			var c = go.AddComponent<Container>();
			c.type = type;
			c.isNetSync = false;
			c.path = go.name;
			c.fullName = new JLang.Data(en, ko);
			c.thingInfos = loot.ToList();
			c.thingSs = new List<SlotItemS>();
		}

		// the general store: its button on the HUD opens the trade; it sells food, rifle rounds and a vest with an option
		static void Store(Transform canvas)
		{
			var go = new GameObject("GeneralStore");
			var shop = go.AddComponent<ShopInGameUnlimited>();
			shop.fullName = new JLang.Data("General store", "잡화점");
			Button btn = Btn(Ui("btn_shop", canvas).gameObject, "Shop", "상점");
			btn.gameObject.SetActive(false);
			Set(shop, "btn", btn, "items", new[] { ("food_can", 1, 20f), ("ammo_556", 30, 30f), ("vest_plated", 1, 250f) }.Select(x => new ShopInGameUnlimited.Item
			{
				p = Resources.Load<SlotItem>(x.Item1), lv = 1, quantity = x.Item2, price = new StatS { c = x.Item3, i = x.Item3, m = x.Item3 },
			}).ToList());
		}

		// while spectating: buy the buff with gold or an ad (it marks the killer for a minute after the respawn), and the mark it shows
		static void Spectator(Transform canvas)
		{
			var freeCam = canvas.GetComponentInChildren<FreeCam>(true);
			Set(freeCam, "buffType", MarkKiller);
			StandIn.Wire(Btn(Ui("btn_buffByGold", freeCam.camTr).gameObject, "Revenge buff (100G)", "복수 버프 (100G)").onClick, freeCam, "OnClick_buffByGold");
			StandIn.Wire(Btn(Ui("btn_buffByAd", freeCam.camTr).gameObject, "Revenge buff (watch an ad)", "복수 버프 (광고 보기)").onClick, freeCam, "OnClick_buffByAd");
			canvas.GetComponentInChildren<UiMarkManager>(true).uiMarkPrefabs[UiMark.Type.EnemyTarget] = Mark("uiMark_enemyTarget");
		}

		static UiMark Mark(string name)
		{
			UiMark mark = null;
			StandIn.BuildPrefabs(() =>
			{
				mark = new GameObject(name, typeof(RectTransform)).AddComponent<UiMark>();
				Transform root = Ui("uiRootGo", mark.transform, typeof(CanvasGroup));
				Set(mark, "uiRootGo", root.gameObject, "isShownAlways", true, "isShownInOffLOS", true, "txt_targetName", Text("txt_targetName", root),
					"img_icon", Ui("img_icon", root, typeof(Image)).GetComponent<Image>(), "img_hpBar", Ui("img_hpBar", root, typeof(Image)).GetComponent<Image>(),
					"tr_normalMark", Ui("tr_normalMark", root), "tr_dirMark", Ui("tr_dirMark", root));
			});
			return mark;
		}

		// a box on the interaction layer, standing on the ground
		static GameObject Block(string name, Vector3 at, Vector3 size)
		{
			var go = new GameObject(name, typeof(BoxCollider));
			go.transform.position = at;
			go.GetComponent<BoxCollider>().size = size;
			go.layer = InteractLayer;
			return go;
		}

		static Button Btn(GameObject go, string en, string ko)
		{
			Label(go.transform, en, ko);
			return go.GetComponent<Button>() ?? go.AddComponent<Button>();
		}

		static void Label(Transform t, string en, string ko) => Text("txt_label", t).text = JLang.Get(en, ko);

		static Transform Row(Transform row, params string[] texts)
		{
			foreach (string p in texts) Text(p, row);
			return row;
		}

		static void Under(Transform parent, params Component[] parts)
		{
			foreach (Component c in parts) c.transform.SetParent(parent, false);
		}

		static void Set(object o, params object[] fieldsAndValues)
		{
			for (int i = 0; i < fieldsAndValues.Length; i += 2) Field(o, (string)fieldsAndValues[i]).SetValue(o, fieldsAndValues[i + 1]);
		}
	}
}
