using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	// J7 gear screen and J8 crates, in the full title. The starting profile holds the M4 rifle equipped, a spare pair of
	// rifles in the desert skin (Rare) and three frag grenades; 100 gold.
	public class GearTests
	{
		static PawnS Saved() => JsonConvert.DeserializeObject<User.S>(PlayerPrefs.GetString("userS")).pawnSs[0];
		static float SavedGold() => JsonConvert.DeserializeObject<User.CloudSaveData>(PlayerPrefs.GetString("csd")).gold;

		// a mouse click on the screen point where the crate's screen camera sees it
		static string ClickOn(Play play, string crate)
		{
			Vector3 p = play.Find<Camera>("cam_ray").WorldToScreenPoint(play.Find<BoxCollider>(crate).transform.position);
			return "mouse " + Mathf.RoundToInt(p.x) + " " + Mathf.RoundToInt(p.y) + " click";
		}

		[Fact]
		public void GearScreenShowsASlotsItemsThenUpgradesEquipsAndSells()
		{
			using (var play = new Play())
			{
				play.Run("wait 3", "click sc_WeaponA", "wait 1.5");
				Assert.Equal("M4 rifle", play.Text("uiContent/0/txt_name"));
				Assert.Equal("Common 1", play.Text("uiContent/0/txt_grade"));
				Assert.Equal("Rare 1", play.Text("uiContent/1/txt_grade"));
				Assert.Equal("X2", play.Text("uiContent/1/txt_quantity"));
				Assert.Null(play.Find<Button>("btn_upgrade"));

				play.Run("click uiContent/1");
				Assert.Equal("M4 rifle (desert)", play.Text("uiAdM/txt_name"));
				Assert.Equal("Rare1", play.Text("uiAdM/txt_gradeAndLevel"));
				Assert.StartsWith("Power : 25.2\nAttack interval : 0.09s", play.Text("uiAdM/txt_stats"));
				Assert.Equal("AutomaticRifle type Attack interval 10% down", play.Text("uiAdM/txt_optBySelf"));
				Assert.Equal("100", play.Text("uiAdM/txt_sellPrice"));

				play.Run("click btn_upgrade");
				Assert.Equal("Success chance 90%", play.Text("txt_chance"));
				Random.InitState(2);    // a roll under the chance
				play.Run("click btn_confirmUpgrade");
				Assert.Equal("Rare 2", play.Text("uiContent/1/txt_grade"));
				Assert.Equal("X1", play.Text("uiContent/1/txt_quantity"));
				play.Run("click btn_equip", "wait 1.5");
				Assert.Equal("Rare 2", play.Text("sc_WeaponA/txt_grade"));

				play.Run("click sc_WeaponA", "wait 1.5", "click uiContent/0");
				Assert.Equal("50", play.Text("uiAdM/txt_sellPrice"));
				play.Run("click btn_sell");
				Assert.Equal(150f, User.ins.csd.gold);
				Assert.Null(play.Text("uiContent/1/txt_name"));

				var rifles = Saved().thingSs.Where(t => t.path == "rifle_m4").ToList();
				Assert.Single(rifles);
				Assert.Equal(("rifle_m4_desert", 2, 1, 0), (rifles[0].skinS.na, rifles[0].l, rifles[0].q, rifles[0].slot));
				Assert.Equal(150f, SavedGold());
			}
		}

		// J7: a roll over the upgrade's success chance spends the two copies and gives no level
		[Fact]
		public void FailedUpgradeSpendsBothCopiesAndGivesNoLevel()
		{
			using (var play = new Play())
			{
				play.Run("wait 3", "click sc_WeaponA", "wait 1.5", "click uiContent/1", "click btn_upgrade");
				Random.InitState(0);    // a roll over the chance
				Assert.Contains("txt_toast (text): Upgrade failed.", play.Run("click btn_confirmUpgrade"));
				Assert.Null(play.Text("uiContent/1/txt_name"));
				Assert.Equal(new[] { ("rifle_m4", 1, 1) }, Saved().thingSs.Where(t => t.path == "rifle_m4").Select(t => (t.skinS.na, t.l, t.q)));
			}
		}

		[Fact]
		public void EachSoldCopyPaysItsPriceAndASoldOutItemPaysNoMore()
		{
			using (var play = new Play())
			{
				play.Run("wait 3", "click sc_Consumable", "wait 1.5");
				Assert.Equal("17", play.Text("uiAdM/txt_sellPrice"));
				play.Run("click btn_sell", "click btn_sell", "click btn_sell");
				Assert.Equal("Empty", play.Text("sc_Consumable/txt_name"));
				play.Run("click btn_sell");
				Assert.Equal(150f, User.ins.csd.gold, 3);
				Assert.DoesNotContain(Saved().thingSs, t => t.path == "grenade_frag");
			}
		}

		[Fact]
		public void ClickedCrateTakesItsPriceAndSavesTheRolledPrize()
		{
			using (var play = new Play())
			{
				play.Run("wait 3", "click btn_gamble", "wait 1");
				PawnS before = User.ins.s.pawnSs[0].Duplicate();
				Random.InitState(7);
				play.Run(ClickOn(play, "tr_bronzeBox"));
				Assert.Equal(0f, User.ins.csd.gold);
				play.Run("wait 6");

				PawnS after = Saved();
				Assert.Equal(0f, SavedGold());
				SkinS skin = after.skins.SingleOrDefault(k => k.n);
				if (skin != null)
				{
					// a character skin: one more of it, shown on its pawn in the skin's grade colour
					Assert.Equal(before.skins.Where(k => k.na == skin.na && k.gr == skin.gr).Sum(k => k.q) + 1, skin.q);
					Assert.InRange(skin.gr, 0, 1);
					var shown = Object.FindObjectsOfType<PawnHuman>().Single();
					Assert.Equal(Resources.Load<Skin>("Skin/" + skin.na).grs[skin.gr].color, shown.GetComponentInChildren<Renderer>().material.GetColor("_Color"));
					Assert.Null(play.Text("uiAdm/txt_name"));
				}
				else
				{
					// an item of the box in its skin and grade, its pack added, shown with its description
					SlotItemS item = after.thingSs.Single(t => t.q != (before.thingSs.FirstOrDefault(b => b.path == t.path && b.l == t.l && b.skinS.na == t.skinS.na && b.skinS.gr == t.skinS.gr)?.q ?? 0));
					Assert.Equal(0, item.skinS.gr);
					Assert.Equal(JLang.ToStr(Resources.Load<Skin>("Skin/" + item.skinS.na).fullName), play.Text("uiAdm/txt_name"));
				}
				play.Run("click btn_ok", "wait 1");
				Assert.Equal("M4 rifle", play.Text("sc_WeaponA/txt_name"));
			}
		}

		// J8 and J7: a prize's option for every item of its type counts in the stats its crate shows, and in the gear screen's
		// stats of a copy that is not equipped
		[Fact]
		public void CratesPrizeShowsItsTypeOptionInItsStats()
		{
			using (var play = new Play())
			{
				play.Run("wait 3", "click btn_gamble", "wait 1");
				Skin desert = Resources.Load<Skin>("Skin/rifle_m4_desert");
				desert.options[0].isApplySelfOnly = false;
				typeof(UiGamble).GetField("testItem", BindingFlags.Instance | BindingFlags.NonPublic)
					.SetValue(play.Find<UiGamble>("UiGamble"), new UiGamble.Item { skin = desert, grade = (Grade)1 });
				play.Run(ClickOn(play, "tr_bronzeBox"), "wait 6");
				Assert.StartsWith("Power : 25.2\nAttack interval : 0.09s", play.Text("uiAdm/txt_stats"));

				// the gear screen, for a copy that is not equipped
				play.Run("click btn_ok", "wait 1", "click sc_WeaponA", "wait 1.5", "click uiContent/1");
				Assert.StartsWith("Power : 25.2\nAttack interval : 0.09s", play.Text("uiAdM/txt_stats"));
			}
		}

		// J8: while the crate an ad paid for opens, a click on another crate opens nothing
		[Fact]
		public void CrateOpenedAfterAnAdTakesNoOtherClickWhileItOpens()
		{
			using (var play = new Play())
			{
				play.Run("wait 3");
				User.ins.AddGold(-100);
				play.Run("click btn_gamble", "wait 1");
				Advertisement.StandInNextResult = ShowResult.Finished;
				play.Run(ClickOn(play, "tr_bronzeBox"), "wait 0.5");
				User.ins.AddGold(500);
				play.Run(ClickOn(play, "tr_silverBox"), "wait 0.2");
				Assert.Equal(500f, User.ins.csd.gold);
			}
		}

		[Fact]
		public void WithoutTheGoldTheBronzeCrateOffersAnAdAndTheOthersTheGoldScreen()
		{
			using (var play = new Play())
			{
				play.Run("wait 3");
				User.ins.AddGold(-60);
				play.Run("click btn_gamble", "wait 1");
				string shown = play.Run(ClickOn(play, "tr_bronzeBox"), "wait 6");
				Assert.Contains("Ads failed.", shown);
				Assert.Equal(40f, User.ins.csd.gold);

				play.Run(ClickOn(play, "tr_silverBox"));
				Assert.Equal("Not enough gold. Get some gold? (buy and free)", play.Text("txt_popupYesNo"));
				play.Run("click btn_popupYes", "wait 1");
				Assert.True(play.Find<UiGetGold>("UiGetGold").isShown);
				Assert.NotNull(play.Find<Button>("btn_150g"));
				Assert.Equal(40f, User.ins.csd.gold);
			}
		}
	}
}
