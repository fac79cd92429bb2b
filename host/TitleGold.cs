using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Host.Kit;

namespace Host
{
	// J9 get gold (UiGetGold: the in-app gold packs and the rewarded ad) and J10 options and preferences (UiOption,
	// UiPreference, each opened by a button on the title's canvas).
	static class TitleGold
	{
		// the packs on sale (sku, gold) and the sku UiGetGold.OnClick takes as the rewarded ad
		static readonly (string sku, int gold)[] packs = { ("gold_1000", 1000), ("gold_5000", 5000) };
		const string adSku = "150g";

		public static void Build(TitleUi ui)
		{
			GetGold(ui);
			Preference(ui.canvas);
		}

		// UiGetGold stays active (its Start connects billing); its root panel is what Show and Hide fade
		static void GetGold(TitleUi ui)
		{
			UiGetGold g = ui.getGold;
			Transform root = Ui("root", g.transform);
			root.gameObject.SetActive(false);
			Set(g, "root", root);
			Set(g, "cg", root.gameObject.AddComponent<CanvasGroup>());
			Set(g, "uiTitleMain", ui.main);
			Set(g, "uiCharacter", ui.character);
			Set(g, "uiInven", ui.inven);
			Set(g, "uiGoldBurst", GoldBurst(g.transform));
			Set(g, "iapItems", packs.Select(p =>
			{
				Button b = PackBtn("btn_" + p.sku, root, g, p.sku);
				return new UiGetGold.IapItem { sku = p.sku, gold = p.gold, txt_price = Ui("txt_price", b.transform, typeof(Text)).GetComponent<Text>() };
			}).ToList());
			PackBtn("btn_" + adSku, root, g, adSku);
			StandIn.Wire(Btn("btn_back", root).onClick, g, "Hide");
			g.gameObject.SetActive(true);
		}

		// the coins flying to the gold count after a purchase: a template item the burst copies
		static UiAboveGoldBurst GoldBurst(Transform parent)
		{
			Transform t = Ui("uiGoldBurst", parent);
			var burst = t.gameObject.AddComponent<UiAboveGoldBurst>();
			var item = Ui("ins_item", t, typeof(Image)).gameObject.AddComponent<UiAboveGoldBurstItem>();
			Set(item, "curve_force", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)));
			Set(burst, "ins_item", item);
			return burst;
		}

		// UiOption (in the stage, beside the input schemes it sets): the move and look sensitivities; its Start hides the panel
		public static UiOption Option(Transform canvas)
		{
			var o = Filler.Fill(Ui("UiOption", canvas).gameObject.AddComponent<UiOption>(), true);
			Transform root = Get<GameObject>(o, "root").transform;
			StandIn.Wire(Btn("btn_confirm", root).onClick, o, "OnClick_confirm");
			StandIn.Wire(Btn("btn_cancel", root).onClick, o, "OnClick_cancle");
			StandIn.Wire(Btn("btn_option", canvas).onClick, o, "Show");
			return o;
		}

		// UiPreference: one slider a preference; the same button opens and closes it
		static void Preference(Transform canvas)
		{
			var p = Filler.Fill(Ui("UiPreference", canvas).gameObject.AddComponent<UiPreference>());
			p.rootGo.SetActive(false);
			p.slides = Enum.GetValues(typeof(Preference.Type)).Cast<Preference.Type>()
				.ToDictionary(t => t, t => Ui("slider_" + t, p.rootGo.transform, typeof(Slider)).GetComponent<Slider>());
			StandIn.Wire(Btn("btn_ok", p.rootGo.transform).onClick, p, "OnClikck_ok");
			StandIn.Wire(Btn("btn_close", p.rootGo.transform).onClick, p, "Toggle");
			StandIn.Wire(Btn("btn_preference", canvas).onClick, p, "Toggle");
		}

		// a button calling UiGetGold.OnClick with its sku, as the inspector's string argument does
		static Button PackBtn(string name, Transform parent, UiGetGold g, string sku)
		{
			Button b = Btn(name, parent);
			StandIn.Wire(b.onClick, g, "OnClick", sku);
			return b;
		}

	}
}
