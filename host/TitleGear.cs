using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Host.Kit;

namespace Host
{
	// J7, the gear screen (UiInventoryManager: one shortcut a slot of the lobby pawn, the list of owned items of
	// the slot's type, the item's description, equip, sell and upgrade) and J8, the crates (UiGamble: three
	// crates in front of its own camera, picked with the mouse). Both belong to the full title.
	static class TitleGear
	{
		public static void Build(TitleUi ui)
		{
			if (ui.tm == null) return;
			Inventory(ui);
			Gamble(ui);
		}

		// the gear screen is on the lobby from the start, as the scene has it
		static void Inventory(TitleUi ui)
		{
			UiInventoryManager inv = ui.inven;
			var pawn = Get<Pawn>(ui.tm, "pawn");
			if (pawn.slots.Count == 0) pawn.slots = Prefabs.slotTypes.Select(t => new Slot { type = t }).ToList();
			Set(inv, "cg", inv.gameObject.AddComponent<CanvasGroup>());
			Set(inv, "uiTitleMain", ui.main);
			Set(inv, "uiCharacter", ui.character);
			Set(inv, "ctrl", pawn);
			Set(inv, "p_li", Row(inv));
			Transform rt = Ui("rt", inv.transform);
			Set(inv, "rt", rt);
			Set(inv, "go_shortCuts", pawn.slots.Select((s, i) =>
			{
				Transform sc = Ui("sc_" + s.type, rt, typeof(CanvasGroup), typeof(Button));
				Parts(sc);
				StandIn.Wire(sc.GetComponent<Button>().onClick, inv, "OnClikc_change", i);
				return sc.GetComponent<CanvasGroup>();
			}).ToList());
			Filler.Fill(inv);
			Filler.Nest(inv, "cg_eqList", "rt_equipList");
			Filler.Nest(inv, "rt_equipList", "uiScroll");
			Filler.Nest(inv, "cg_Expansion", "uiAdM", "btn_upgrade", "btn_sell");
			var list = Get<CanvasGroup>(inv, "cg_eqList");
			var expansion = Get<CanvasGroup>(inv, "cg_Expansion");
			list.gameObject.SetActive(false);
			expansion.gameObject.SetActive(false);
			StandIn.Wire(Btn("btn_equip", expansion.transform).onClick, inv, "OnClick_equip");
			StandIn.Wire(Get<Button>(inv, "btn_upgrade").onClick, inv, "OnClick_upgrade");
			StandIn.Wire(Get<Button>(inv, "btn_sell").onClick, inv, "OnClick_sell");

			var scroll = Get<UiScroll>(inv, "uiScroll");
			var content = Ui("uiContent", scroll.transform).gameObject.AddComponent<UiScrollContent>();
			content.rt = (RectTransform)content.transform;
			content.uiScroll = scroll;
			Set(content, "uiDragPn", Get<UiDragPanel>(inv, "uiDragPn"));
			scroll.uiContent = content;
			Filler.Fill(scroll);
			StandIn.Wire(scroll.e_onIdx_changed, inv, "OnItemChanged");

			Filler.Fill(Get<UiActorDescriptionManager>(inv, "uiAdM"));
			var upgrade = Get<UiUpgrade>(inv, "uiUpgrade");
			Set(upgrade, "uiInven", inv);
			Filler.Fill(upgrade);
			Filler.Fill(Get<ObjectViewer3D>(inv, "objViewer"));
			inv.gameObject.SetActive(true);
		}

		// a row of the item list: the whole row is its button, passing itself (the row's name is its index)
		static Transform Row(UiInventoryManager inv)
		{
			Transform li = null;
			StandIn.BuildPrefabs(() =>
			{
				li = new GameObject("li_item", typeof(RectTransform), typeof(Button)).transform;
				Parts(li);
				Ui("txt_quantity", li, typeof(Text));
				Ui("img_hl", li, typeof(Image)).gameObject.SetActive(false);
				StandIn.Wire(li.GetComponent<Button>().onClick, inv, "OnClick_li", li.GetComponent<Button>());
			});
			return li;
		}

		// what a shortcut and a row show of an item: its name first (the label a click reads), grade and level, icon, badges
		static void Parts(Transform t)
		{
			Ui("txt_name", t, typeof(Text));
			Ui("txt_grade", t, typeof(Text));
			Ui("img_icon", t, typeof(Image));
			Transform icons = Ui("icons", t);
			Ui("img_new", icons, typeof(Image));
			Ui("img_upgrade", icons, typeof(Image));
		}

		// The crates stand in front of the screen's own camera, on the layer its ray picks: at 1280x720 the bronze one is
		// under the point (474, 339), the silver one (640, 339), the gold one (806, 339). The prize appears where they stood.
		// UiGamble is not given to the filler, which would give testItem a blank skin (a test prize replacing every roll).
		static void Gamble(TitleUi ui)
		{
			UiGamble g = ui.gamble;
			Set(g, "cg", g.gameObject.AddComponent<CanvasGroup>());
			Set(g, "uiTitleMain", ui.main);
			Set(g, "uiInven", ui.inven);
			Set(g, "uiCharacter", ui.character);
			Set(g, "uiGetGold", ui.getGold);
			Set(g, "uiDragPanel", Ui("uiDragPanel", g.transform).gameObject.AddComponent<UiDragPanel>());

			var stage = new GameObject("GambleViewer").transform;
			stage.position = new Vector3(0f, 50f, 0f);
			var viewer = stage.gameObject.AddComponent<ObjectViewer3D>();
			Filler.Fill(viewer);
			Set(g, "viewer", viewer);
			var cam = new GameObject("cam_ray").AddComponent<Camera>();
			cam.transform.SetParent(stage, false);
			cam.transform.localPosition = new Vector3(0f, 0f, -3f);
			Set(g, "cam_ray", cam);
			foreach (string box in new[] { "tr_bronzeBox", "tr_silverBox", "tr_goldBox" })
			{
				var crate = new GameObject(box, typeof(BoxCollider)) { layer = Layers.Cam };
				crate.GetComponent<BoxCollider>().size = Vector3.one * 0.5f;
				crate.transform.SetParent(stage, false);
				Set(g, box, crate.transform);
			}
			var glow = new GameObject("ptc_glowMore").AddComponent<ParticleSystem>();
			glow.transform.SetParent(stage, false);
			Set(g, "ptc_glowMore", glow);
			stage.gameObject.SetActive(false);

			// before the pick: the price tags; after it: the prize's description (an item's) and the OK button
			Transform before = Ui("cg_before", g.transform, typeof(CanvasGroup));
			Set(g, "cg_before", before.GetComponent<CanvasGroup>());
			foreach (var (crate, price) in new[] { ("bronze", 100), ("silver", 500), ("gold", 1500) })
				Ui("txt_" + crate, before, typeof(Text)).GetComponent<Text>().text = price + "G";
			Transform after = Ui("cg_after", g.transform, typeof(CanvasGroup));
			Transform detail = Ui("tempUiDetail", after);
			Set(g, "cg_after", after.GetComponent<CanvasGroup>());
			Set(g, "tempUiDetail", detail.gameObject);
			Set(g, "uiAdm", Filler.Fill(Ui("uiAdm", detail).gameObject.AddComponent<UiActorDescriptionManager>()));
			StandIn.Wire(Btn("btn_ok", after).onClick, g, "OnClick_ok");
			after.gameObject.SetActive(false);

			// a roll under a chance gives a character skin of its grade (0 Common .. 3 Legend); past the last chance, one of the box's items
			Set(g, "skins", new[] { "survivor", "survivor_urban", "scout" }.Select(n => Resources.Load<Skin>("Skin/" + n)).ToList());
			Set(g, "bronze", Box((0, 0.2f), (1, 0.3f), (0, "rifle_m4"), (0, "pistol_p9"), (0, "grenade_frag")));
			Set(g, "silver", Box((1, 0.3f), (2, 0.4f), (1, "rifle_m4_desert"), (1, "knife_combat"), (1, "armor_vest")));
			Set(g, "gold", Box((2, 0.4f), (3, 0.5f), (2, "rifle_m4_desert"), (3, "armor_vest")));
		}

		static UiGamble.Box Box((int g, float c) a, (int g, float c) b, params (int g, string skin)[] items) => new UiGamble.Box
		{
			chances = new List<UiGamble.Chance> { new UiGamble.Chance { grade = (Grade)a.g, chanceCumul = a.c }, new UiGamble.Chance { grade = (Grade)b.g, chanceCumul = b.c } },
			otherItems = items.Select(i => new UiGamble.Item { grade = (Grade)i.g, skin = Resources.Load<Skin>("Skin/" + i.skin) }).ToList(),
		};

	}
}
