using System;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests
{
	// J22 inventory and trade, J23 item use, buffs, skills and stats, J30 the spectator's ad buff: the village stage, its trading
	// post (locker, repair bench, ammo station), the general store and the inventory screen; the team death match stage's bots.
	public class TradeTests
	{
		static PawnHuman Local => (PawnHuman)GameManager.ins.localCtrl;

		// title, quick play, the village (or another mode); `dress` changes the saved pawn first, as an earlier game would have
		static Play Enter(Action<PawnS> dress = null, string mode = "Village")
		{
			var play = new Play();
			play.Run("wait 3");
			dress?.Invoke(User.ins.s.pawnSs[0]);
			play.Run("click btn_quickPlay", "click " + mode, "wait 12");
			return play;
		}

		// the local pawn stands a step south of a thing of the trading post, facing it, and uses it through the interact button
		static string Use(Play play, Vector3 thing)
		{
			Vector3 at = new Vector3(thing.x, 0f, thing.z - 1.5f);
			Local.tr.position = at; Local.rg.position = at;
			Local.tr.rotation = Quaternion.identity; Local.rg.rotation = Quaternion.identity;
			return play.Run("wait 0.7", "click btn_interact", "wait 1");
		}

		static string Things() => string.Join(",", Local.s.thingSs.Select(t => t.path + "x" + t.q + "@" + t.slot));

		static SlotItemS Thing(string path) => Resources.Load<Thing>(path).s.Duplicate();

		// the weight shown is what the pawn carries: each thing's unit mass times its quantity
		static void WeighsWhatItCarries(Play play) =>
			Assert.Equal(Local.s.thingSs.Sum(t => t.GetMass() * t.q), float.Parse(play.Text("txt_playerInvenWeight").Split(' ')[0]), 3);

		// the trade screen lists only views still shown
		static void ListsLiveViews() => Assert.All(UiPlayer.ins.usis, u => Assert.True(u));

		// J22: the inventory opens on its tabs (the things, the skills, the character with its stats and journal) and closes; the
		// pawn's input waits while it is open
		[Fact]
		public void InventoryOpensOnItsTabsAndCloses()
		{
			using (var play = Enter())
			{
				string shown = play.Run("click Inventory");
				Assert.Contains("txt_playerGold (text): 100G", shown);
				Assert.Contains("txt_playerInvenWeight (text): 18.78", shown);
				Assert.Contains("li_slot(Clone)/txt_tpye #4 (text): Frag grenade equiped", shown);
				Assert.Contains("slot_inventory/usi(Clone)/txt_name #3 (text): 9mm rounds", shown);
				Assert.Contains("UiSlotItemDetail/txt_stat (text): Power : 24 | AtkInterval : 0.1 |", shown);
				Assert.False(UiControl.ins.isUpdateLocalInput);

				shown = play.Run("click tgl_skill");
				Assert.Contains("li_slot(Clone)/txt_tpye (text): (gone)", shown);
				Assert.Contains("slot_inventory/usi(Clone)/txt_name (text): (gone)", shown);
				shown = play.Run("click tgl_character");
				Assert.Contains("UiSlotItemDetail/txt_name (text): Survivor", shown);
				Assert.Contains("UiSlotItemDetail/txt_stat (text): 0 kills | 0 death", shown);
				Assert.Contains("li_stat(Clone)/txt_stat #5 (text): Strength : 10", shown);
				shown = play.Run("click tgl_inventory");
				Assert.Contains("li_slot(Clone)/txt_tpye (text): M4 rifle equiped", shown);

				shown = play.Run("click Close");
				Assert.Contains("txt_playersName (text): (gone)", shown);
				Assert.True(UiControl.ins.isUpdateLocalInput);
				Assert.Empty(StandIn.errors);
			}
		}

		// J22: the locker's things and the pawn's move both ways by drag and drop: part of a stack (the slider) and then the rest,
		// which leaves its slot; food taken fills the empty slot of its kind; each move changes the weight by what moved; what is
		// too heavy is refused; the locker keeps what it got
		[Fact]
		public void LockerTradesBothWaysSplitsStacksRefusesTooHeavyAndEquipsWhatArrives()
		{
			using (var play = Enter())
			{
				string shown = Use(play, StageTrade.locker);
				Assert.Contains("txt_othersName (text): Locker", shown);
				Assert.Contains("slot_others/usi(Clone)/txt_name #3 (text): Old helmet", shown);

				shown = play.Run("drag slot_inventory/Frag grenade slot_others");
				Assert.Contains("txt_popupSlideVal (text): 3", shown);
				play.Run("slide slider_popupSlide 1", "click btn_popupSlideYes", "wait 0.2");
				Assert.Equal("2", play.Text("btn_shortCut3/txt_ammo"));
				WeighsWhatItCarries(play);
				play.Run("drag slot_inventory/Frag grenade slot_others", "click btn_popupSlideYes");
				Assert.DoesNotContain("grenade_frag", Things());
				Assert.Null(Local.slots[3].si);
				Assert.Null(play.Text("btn_shortCut3/txt_name"));

				play.Run("drag slot_others/Canned food slot_inventory", "slide slider_popupSlide 2", "click btn_popupSlideYes", "wait 0.2");
				Assert.Equal(("Canned food", "2"), (play.Text("btn_shortCut3/txt_name"), play.Text("btn_shortCut3/txt_ammo")));
				Assert.Equal("food_can", Local.slots[3].si.s.path);
				WeighsWhatItCarries(play);
				ListsLiveViews();

				Assert.Contains("txt_toast (text): Weight exceeded.", play.Run("drag slot_others/Generator slot_inventory"));
				Assert.DoesNotContain("generator", Things());
				play.Run("drag slot_others/Old helmet slot_inventory");
				WeighsWhatItCarries(play);
				Assert.Contains("helmet_oldx1@1000", Things());

				// closed and opened again, the locker has the can left, the grenades and the generator
				play.Run("click Close");
				shown = Use(play, StageTrade.locker);
				Assert.Contains("slot_others/usi(Clone)/txt_quantity (text): X1", shown);
				Assert.Contains("slot_others/usi(Clone)/txt_name #2 (text): Generator", shown);
				Assert.Contains("slot_others/usi(Clone)/txt_quantity #3 (text): X3", shown);
				Assert.Empty(StandIn.errors);
			}
		}

		// J22: a grenade split off into the locker, taken back after the rest were sold, is equipped again
		[Fact]
		public void GrenadeSplitIntoTheLockerComesBackEquippedAfterTheRestWereSold()
		{
			using (var play = Enter())
			{
				Use(play, StageTrade.locker);
				play.Run("drag slot_inventory/Frag grenade slot_others", "slide slider_popupSlide 1", "click btn_popupSlideYes", "click Close");
				play.Run("click Shop", "drag slot_inventory/Frag grenade slot_others", "click btn_popupSlideYes", "click btn_popupYes", "click Close");
				Use(play, StageTrade.locker);
				play.Run("drag slot_others/Frag grenade slot_inventory", "wait 0.2");
				Assert.Contains("grenade_fragx1@3", Things());
				Assert.Equal("1", play.Text("btn_shortCut3/txt_ammo"));
				Assert.Empty(StandIn.errors);
			}
		}

		// J22: a locker emptied by others, opened after the store, takes what is dropped on it
		[Fact]
		public void EmptyLockerOpenedAfterTheStoreTakesWhatIsDroppedOnIt()
		{
			using (var play = Enter())
			{
				play.Run("click Shop", "click Close");
				Container locker = play.Find<Container>("locker");
				locker.thingSs.Clear();
				Use(play, StageTrade.locker);
				play.Run("drag slot_inventory/P9 pistol slot_others");
				Assert.Equal("pistol_p9", locker.thingSs.Single().path);
				Assert.DoesNotContain("pistol_p9", Things());
				Assert.Empty(StandIn.errors);
			}
		}

		// J22: the general store sells and buys only on Yes: too little gold refuses, No leaves gold and things as they were
		[Fact]
		public void StoreBuysAndSellsOnlyOnYes()
		{
			using (var play = Enter())
			{
				Assert.Contains("txt_othersName (text): General store", play.Run("click Shop"));
				Assert.Contains("txt_toast (text): Not enough gold", play.Run("drag slot_others/Plated vest slot_inventory", "wait 0.1"));
				ListsLiveViews();
				// a card let go over no slot goes back alone
				UiSlotItem can = UiPlayer.ins.usis.First(u => u.siS.path == "food_can");
				var release = new PointerEventData(EventSystem.current);
				can.OnBeginDrag(release); can.OnDrag(release); can.OnEndDrag(release);
				play.Run("wait 0.1");
				Assert.Single(UnityEngine.Object.FindObjectsOfType<UiSlotItem>(), u => u.siS.path == "food_can");
				string before = Things();
				Assert.Contains("txt_popupYesNo (text): buy?", play.Run("drag slot_others/Canned food slot_inventory"));
				play.Run("click btn_popupNo", "wait 0.1");
				Assert.Equal((100f, before), (User.ins.csd.gold, Things()));
				ListsLiveViews();

				play.Run("drag slot_others/Canned food slot_inventory", "click btn_popupYes");
				Assert.Equal((80f, "80G"), (User.ins.csd.gold, play.Text("txt_playerGold")));
				Assert.Contains("food_canx1@1000", Things());

				Assert.Contains("txt_popupYesNo (text): sell?", play.Run("drag slot_inventory/P9 pistol slot_others"));
				play.Run("click btn_popupNo");
				Assert.Equal((80f, "pistol_p9"), (User.ins.csd.gold, Local.slots[1].si.s.path));
				Assert.Same(Local, Local.s.thingSs.First(t => t.path == "pistol_p9").owner);

				play.Run("drag slot_inventory/P9 pistol slot_others", "click btn_popupYes");
				Assert.Equal(140f, User.ins.csd.gold);
				Assert.DoesNotContain("pistol_p9", Things());
				Assert.Null(Local.slots[1].si);
				Assert.Null(play.Text("btn_shortCut1/txt_name"));
				// a tap on the emptied button takes nothing out
				play.Run("click Close", "click btn_shortCut1", "wait 2");
				Assert.Equal("rifle_m4", Local.btnThings[0].s.path);
				Assert.Empty(StandIn.errors);
			}
		}

		// J22: a can joins the stack of cans already there, weighed by the cans moved: sold to the store after one sold before,
		// bought while one is carried, one of two sold with the slider; ten rounds bought join the rifle's reserve
		[Fact]
		public void StoreStacksCansAndRoundsSoldAndBoughtAndWeighsThem()
		{
			using (var play = Enter())
			{
				play.Run("click Shop");
				for (int i = 0; i < 2; i++)
					play.Run("drag slot_others/Canned food slot_inventory", "click btn_popupYes", "drag slot_inventory/Canned food slot_others", "click btn_popupYes");
				Assert.Equal((80f, "18.78"), (User.ins.csd.gold, play.Text("txt_playerInvenWeight").Substring(0, 5)));
				Assert.DoesNotContain("food_can", Things());

				play.Run("drag slot_others/Canned food slot_inventory", "click btn_popupYes", "drag slot_others/Canned food slot_inventory", "click btn_popupYes");
				Assert.Contains("food_canx2@1000", Things());
				Assert.Equal((40f, "19.38"), (User.ins.csd.gold, play.Text("txt_playerInvenWeight").Substring(0, 5)));
				play.Run("drag slot_inventory/Canned food slot_others", "slide slider_popupSlide 1", "click btn_popupSlideYes", "click btn_popupYes");
				Assert.Contains("food_canx1@1000", Things());
				WeighsWhatItCarries(play);

				play.Run("drag slot_others/5.56mm rounds slot_inventory", "slide slider_popupSlide 10", "click btn_popupSlideYes", "click btn_popupYes", "wait 0.2");
				Assert.Equal(("ammo_556x130@1000", "30/130"), (Things().Split(',').Single(t => t.StartsWith("ammo_556")), play.Text("btn_shortCut0/txt_ammo")));
				WeighsWhatItCarries(play);
				Assert.Empty(StandIn.errors);
			}
		}

		// J22: a worn rifle is repaired at the bench for 100 gold; a helmet is dumped out of the inventory onto the ground before the
		// pawn; the ammo station fills the rifle's magazine and reserve
		[Fact]
		public void BenchRepairsForGoldDumpedThingsLieInTheWorldAndTheAmmoStationRefills()
		{
			Action<PawnS> dress = s =>
			{
				s.thingSs.Add(Thing("helmet_old"));
				foreach (SlotItemS rifle in s.thingSs.Where(t => t.path == "rifle_m4")) rifle.statSs.Get(StatType.Condition).c = 40f;
			};
			using (var play = Enter(dress))
			{
				Use(play, StageTrade.bench);
				Assert.Contains("Condition : 40 ( - 60 )", play.Run("click slot_inventory/M4 rifle"));
				string shown = play.Run("click btn_repair");
				Assert.Contains("txt_playerGold (text): 0G", shown);
				Assert.Contains("Condition : 100 |", shown);
				Assert.Equal(0f, User.ins.csd.gold);

				play.Run("click Close", "click Inventory", "click Old helmet");
				Assert.Contains("txt_playerInvenWeight (text): 18.78", play.Run("click btn_dump", "wait 1"));
				Assert.DoesNotContain("helmet_old", Things());
				Thing dumped = UnityEngine.Object.FindObjectsOfType<Thing>().Single(t => t.name == "helmet_old(Clone)");
				Assert.InRange(Vector3.Distance(dumped.transform.position, Local.tr.position + Local.tr.forward * 1.5f), 0f, 1f);

				var rifle = (WeaponBase)Local.slots[0].si;
				rifle.ammoS.q = 7; rifle.s.datas[0].v = 3; // as shots would leave them
				play.Run("click Close", "wait 0.2");
				Assert.Equal("3/7", play.Text("btn_shortCut0/txt_ammo"));
				Use(play, StageTrade.ammoStation);
				Assert.Equal("30/120", play.Text("btn_shortCut0/txt_ammo"));
				Assert.Empty(StandIn.errors);
			}
		}

		// J23: food eaten from the shortcut bar heals 5 a second five times with its icon counting down; while it cools down it
		// cannot be eaten, after that it can
		[Fact]
		public void FoodHealsOverTimeWithItsIconAndCoolsDown()
		{
			Action<PawnS> food = s =>
			{
				SlotItemS can = Thing("food_can");
				(can.slot, can.q) = (3, 3);
				s.thingSs[s.thingSs.FindIndex(t => t.slot == 3)] = can;
			};
			using (var play = Enter(food))
			{
				play.Run("wait 5"); // the cooldown a thing starts its round with
				Local.hp.c = 50f; // as a hit would leave it
				Assert.Contains("uiBuffIcon(Clone)/txt_remainT (text): 4", play.Run("click btn_shortCut3", "wait 0.2"));
				Assert.Equal(("2", 1), (play.Text("btn_shortCut3/txt_ammo"), Local.buffs.Count));
				play.Run("wait 1.2");
				Assert.InRange(Local.hp.c, 56f, 57f);
				play.Run("click btn_shortCut3", "wait 0.2");
				Assert.Equal("2", play.Text("btn_shortCut3/txt_ammo"));

				string shown = play.Run("wait 5");
				Assert.Contains("uiBuffIcon(Clone)/txt_remainT (text): (gone)", shown);
				Assert.Contains("btn_shortCut3/img_coolTime (bar): 0.00", shown);
				Assert.InRange(Local.hp.c, 80f, 82f); // 25 from the food and 1 a second from regeneration
				Assert.Empty(Local.buffs);
				play.Run("click btn_shortCut3", "wait 0.2");
				Assert.Equal(("1", 1), (play.Text("btn_shortCut3/txt_ammo"), Local.buffs.Count));
				Assert.Empty(StandIn.errors);
			}
		}

		// J23: the battle cry socketed in the rifle is on the bar while the rifle is in hand; used, it shouts and cools down for
		// eight seconds, refusing a second use meanwhile
		[Fact]
		public void SkillSocketedInTheWeaponInHandIsUsedFromTheBarAndCoolsDown()
		{
			using (var play = Enter())
			{
				Assert.Equal("Battle cry", play.Text("btn_shortCut4/txt_name"));
				play.Run("click btn_shortCut4");
				Assert.True(Local.anim.GetCurrentAnimatorStateInfo(0).IsName("Shout"));
				var skill = (Skill)Local.slots[5].si;
				Assert.False(skill.isCoolTimeEnd);
				play.Run("wait 4");
				float left = skill.s.statSs.Get(StatType.CoolTime).c;
				Assert.InRange(left, 3f, 6f); // the game counts it down 0.1 every 0.1 s or more
				Local.anim.Play("Idle");
				play.Run("click btn_shortCut4");
				Assert.False(Local.anim.GetCurrentAnimatorStateInfo(0).IsName("Shout"));
				Assert.Equal(left, skill.s.statSs.Get(StatType.CoolTime).c, 1);
				play.Run("wait 7.5");
				Assert.True(skill.isCoolTimeEnd);

				play.Run("click btn_shortCut1", "wait 2");
				Assert.Null(play.Text("btn_shortCut4/txt_name"));
				play.Run("click btn_shortCut0", "wait 2");
				Assert.Equal("Battle cry", play.Text("btn_shortCut4/txt_name"));
				Assert.Empty(StandIn.errors);
			}
		}

		// J23: where the stage allows only some item types, the skill socketed in the rifle is still on the bar and used from it
		[Fact]
		public void SkillStaysOnTheBarWhereTheStageAllowsOnlySomeItemTypes()
		{
			using (var play = Enter(_ => Resources.Load<Stage>("Stages/" + StageWorld.StageName).allowedThingTypes = new System.Collections.Generic.List<global::Thing.Type> { global::Thing.Type.AutomaticRifle }))
			{
				play.Run("click btn_shortCut4");
				Assert.True(Local.anim.GetCurrentAnimatorStateInfo(0).IsName("Shout"));
				Assert.Empty(StandIn.errors);
			}
		}

		// J23: the urban skin's grade multiplies the pawn's hp and its option the hp regeneration; the desert rifle's grade
		// multiplies its power and its option shortens its attack interval; the stat list and the detail show them
		[Fact]
		public void SkinAndItemOptionsChangeTheComputedStatsTheListsShow()
		{
			Action<PawnS> dress = s =>
			{
				s.skinIdx = 1;
				SlotItemS rifle = s.thingSs.First(t => t.slot == 0), desert = s.thingSs.First(t => t.skinS.na == "rifle_m4_desert");
				(rifle.slot, rifle.btn, desert.slot, desert.btn) = (1000, -1, 0, 0);
			};
			using (var play = Enter(dress))
			{
				Assert.Equal(105f, Local.hp.m, 3);
				Assert.Equal(1.5f, Local.s.statSs.Get(StatType.HpRegen).c, 3);
				SlotItemS rifle = Local.slots[0].si.s;
				Assert.Equal("rifle_m4_desert", rifle.skinS.na);
				Assert.Equal(25.2f, rifle.statSs.Get(StatType.Power).c, 3);
				Assert.Equal(0.09f, rifle.statSs.Get(StatType.AtkInterval).c, 3);

				Assert.Contains("UiSlotItemDetail/txt_stat (text): Power : 25.2 | AtkInterval : 0.09 ( - 0.01 ) |", play.Run("click Inventory", "click li_slot(Clone)/M4 rifle"));
				string shown = play.Run("click tgl_character");
				Assert.Contains("li_stat(Clone)/txt_stat (text): Hp : 105", shown);
				Assert.Contains("li_stat(Clone)/txt_stat #2 (text): HpRegen : 1.5", shown);
				Assert.Empty(StandIn.errors);
			}
		}

		// the first bot of the round, its AI stopped
		static PawnHuman StillBot(Play play)
		{
			while (!GameManager.ins.GetCtrls().Any(c => c.pView.isSceneView)) play.Run("wait 0.5");
			var bot = (PawnHuman)GameManager.ins.GetCtrls().First(c => c.pView.isSceneView);
			bot.ai.enabled = false;
			bot.ai.StopAllCoroutines();
			return bot;
		}

		// killed by that bot, the player watches it and buys the buff with gold
		static PawnHuman KilledByAStillBotWithABuffBought(Play play)
		{
			var bot = StillBot(play);
			Local.OnHit(new DmgInfo { dmg = 500f, from = bot, offensePoint = 10f });
			play.Run("wait 6");
			Assert.Contains("txt_toast (text): Buff will be applied at next respawn.", play.Run("click btn_buffByGold"));
			return bot;
		}

		// J30: dead and watching the killer, the ad for the revenge buff fails with the ads stand-in (the game's own message); when a
		// test makes the next ad finish, the buff marks the killer after the respawn, and the mark goes a minute later
		[Fact]
		public void SpectatorsAdBuffFailsWithoutAnAdAndAFinishedAdMarksTheKillerForAMinute()
		{
			using (var play = Enter(mode: "Team death match"))
			{
				var bot = StillBot(play);
				void KilledByTheBot()
				{
					bot.tr.position = Local.tr.position - Local.tr.forward * 3f;
					play.Run("wait 0.2");
					var box = Local.body.GetComponentsInChildren<ActorHitBox>().First(b => b.name == "hitBox_chest");
					Vector3 front = box.transform.root.forward;
					PoolManager.ins.GetShot(Resources.Load<Ammo>("ammo_556").p_shot, box.transform.position + front, Quaternion.LookRotation(-front))
						.Init(new DmgInfo { dmg = 500f, from = bot, speed = 400f, crtRate = 1f, offensePoint = 10f });
					play.Run("wait 6.5");
					Assert.Equal("Lv.1 AI killed you.", play.Text("freeCam/txt_name"));
				}

				KilledByTheBot();
				string shown = play.Run("click btn_buffByAd", "wait 6");
				Assert.Contains("txt_toast (text): Ads failed.", shown);
				Assert.DoesNotContain("uiMark_enemyTarget", shown);

				KilledByTheBot();
				Advertisement.StandInNextResult = ShowResult.Finished;
				Assert.Contains("txt_toast (text): Buff will be applied at next respawn.", play.Run("click btn_buffByAd"));
				Assert.Contains("uiMark_enemyTarget(Clone)/uiRootGo/txt_targetName (text): Lv.1 AI", play.Run("wait 5"));
				Assert.Contains("uiMark_enemyTarget(Clone)/uiRootGo/txt_targetName (text): (gone)", play.Run("wait 60"));
				Assert.Empty(StandIn.errors);
			}
		}

		// J30: a buff bought with gold while watching the killer stays bought when the spectator camera is shown again for the same
		// killer (as a wave shows an ally again), and marks the killer after the respawn
		[Fact]
		public void SpectatorsBoughtBuffStaysWhenTheSameTargetIsShownAgain()
		{
			using (var play = Enter(mode: "Team death match"))
			{
				var bot = KilledByAStillBotWithABuffBought(play);
				FreeCam.ins.ToggleOn(FreeCam.Mode.KillerCam, bot);
				Assert.Contains("uiMark_enemyTarget(Clone)/uiRootGo/txt_targetName (text): Lv.1 AI", play.Run("wait 5"));
				Assert.Empty(StandIn.errors);
			}
		}

		// J30: a round that ends while the player watches with a bought buff, before any respawn, applies it to no one
		[Fact]
		public void RoundEndingBeforeTheRespawnAppliesTheBoughtBuffToNoOne()
		{
			using (var play = Enter(mode: "Team death match"))
			{
				KilledByAStillBotWithABuffBought(play);
				GameManager.ins.OnRoundEnd();
				play.Run("wait 1");
				Assert.Empty(StandIn.errors);
			}
		}
	}
}
