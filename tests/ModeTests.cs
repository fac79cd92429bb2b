using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
	// The stage modes besides team death match, each entered from the title's quick play list.
	public class ModeTests
	{
		static Play Enter(Play play, string mode)
		{
			play.Run("wait 3", "click btn_quickPlay", "click " + mode, "wait 12");
			return play;
		}

		static PawnHuman Local => (PawnHuman)GameManager.ins.localCtrl;

		static PawnCreature[] Creatures() => GameManager.ins.GetAliveCtrls().OfType<PawnCreature>().ToArray();

		static string Run(Play play, System.Func<bool> until, float max = 30f)
		{
			string shown = "";
			for (float t = 0f; !until() && t < max; t += 0.25f) shown += play.Run("wait 0.25");
			Assert.True(until());
			return shown;
		}

		// a hit as a weapon of `from` gives it
		static void Hit(IDestroyable target, Controllable from, float dmg) => target.OnHit(new DmgInfo { from = from, dmg = dmg, offensePoint = 10f });

		// battle royale, without the bots: the waiting, ready and playing states with their messages; the loot boxes filled each
		// round; everyone on their own (H) once playing; the safe zone on the compass, shrinking and hurting whoever is outside; with
		// one survivor left the round ends, ranks the players, gives the reward and starts again
		[Fact]
		public void BattleRoyaleRunsItsStatesFillsTheBoxesShrinksTheZoneAndStartsAgain()
		{
			using (var play = Enter(new Play(), "Battle royale"))
			{
				GameManager.ins.StopCoroutine("IEnum_spawnBattleRoyalAi");
				Assert.Equal((GameManager.State.Waiting, "Waiting other players"), (GameManager.ins.state, play.Text("txt_mainMsg")));
				Assert.Matches(@"^\d+ second left\.$", play.Text("txt_subMsg"));
				Container[] boxes = Object.FindObjectsOfType<Container>();
				Assert.Equal(4, boxes.Length);
				Assert.All(boxes, b => Assert.Contains(SceneBase.ins.sceneActors, a => a.transform.position == b.transform.position));
				var loot = boxes.SelectMany(b => b.thingSs).GroupBy(s => s.path).ToDictionary(g => g.Key, g => g.Select(s => s.q).OrderBy(q => q).ToArray());
				Assert.Equal(new[] { 30, 30, 30 }, loot["ammo_556"]);
				Assert.Equal(new[] { 12, 12 }, loot["ammo_9mm"]);
				Assert.Equal((1, 2, 2, 1), (loot["rifle_m4"].Length, loot["pistol_p9"].Length, loot["grenade_frag"].Length, loot["armor_vest"].Length));
				Assert.Equal(new[] { "knife_combat" }, Local.s.thingSs.Select(s => s.path));
				Vector3 center = SaftyZone.ins.tr.position;
				Assert.True(Vector3.Distance(Local.tr.position, center) < 15f);

				GameManager.ins.photonT = 28f;    // the last seconds of waiting
				string shown = Run(play, () => GameManager.ins.state == GameManager.State.Ready, 4f);
				Assert.Contains("txt_mainMsg (text): Ready for fight", shown);
				Assert.Contains("txt_toast (text): Spread and find some weapons", shown);
				Assert.Equal("A", Local.tag);

				GameManager.ins.photonT = 59f;    // the last second of the ready state
				shown = play.Run("wait 3");
				Assert.Contains("txt_toast (text): Now Battle stated. you can attack others", shown);
				Assert.Contains("txt_mainMsg (text): Survivor : 1", shown);
				Assert.Equal(("H", Faction.H), (Local.tag, Local.faction));
				Assert.Contains("txt_toast (text): Safty zone setted.", play.Run("wait 10"));
				Assert.Equal((true, "In safe zone"), (SaftyZone.ins.isOn, play.Text("txt_distance")));
				Assert.InRange(SaftyZone.ins.radius, 98f, 100f);

				// later in the round the zone is smaller; out of it, the zone hurts every five seconds
				GameManager.ins.photonT = 150f;
				play.Run("wait 1.5");
				Assert.Equal(74f, SaftyZone.ins.radius);
				Local.tr.position = Local.rg.position = center + new Vector3(SaftyZone.ins.radius + 30f, 0f, 0f);
				play.Run("wait 0.5");
				Assert.Equal("Safe zone 30m", play.Text("txt_distance"));
				float hp = Local.hp.c;
				play.Run("wait 5");
				Assert.True(hp - Local.hp.c > 8f);

				// a hundred seconds in, one survivor ends the round
				shown = Run(play, () => GameManager.ins.state == GameManager.State.Finish, 12f);
				Assert.Contains("txt_mainMsg (text): Round over", shown + play.Run("wait 0.5"));
				Assert.Equal(("1. Lv.1 " + User.ins.csd.nick, "80 / 1(생존자수) = 80G"), (play.Text("li_player(Clone)/txt_name"), play.Text("txt_rewardGold")));
				Assert.Equal((false, 100f), (SaftyZone.ins.gameObject.activeSelf, SaftyZone.ins.radius));
				shown = play.Run("wait 11");
				Assert.Contains("txt_mainMsg (text): Waiting other players", shown);
				Assert.Equal(GameManager.State.Waiting, GameManager.ins.state);
				Assert.Equal(4, Object.FindObjectsOfType<Container>().Length);
				Assert.Equal(("knife_combat", 100f, "A"), (string.Join(",", Local.s.thingSs.Select(s => s.path)), Local.hp.c, Local.tag));
				Assert.Empty(StandIn.errors);
			}
		}

		// death match: the player spawns at one of the stage's spawn points and a bot joins; the bot's kill is counted and the player
		// respawns, the player's kill is counted; the round ends with its result
		[Fact]
		public void DeathMatchSpawnsFightsABotRespawnsAndEndsTheRound()
		{
			using (var play = Enter(new Play(), "Death match"))
			{
				PawnHuman p = Local;
				Assert.Equal(("1_dm", GameManager.State.Playing), (play.Scene, GameManager.ins.state));
				Transform[] roots = SceneBase.ins.spawnRoots.Values.SelectMany(r => r).ToArray();
				Run(play, () => GameManager.ins.GetCtrls().Any(c => c.pView.isSceneView));
				Controllable bot = GameManager.ins.GetCtrls().First(c => c.pView.isSceneView);
				bot.ai.enabled = false;
				Hit(p, bot, 1000f);
				play.Run("wait 0.1");
				Assert.Equal((Controllable.State.Dead, 1, 1), (p.state, p.deaths, bot.kills));
				play.Run("wait 10.5");
				Assert.Equal(p.hp.m, p.hp.c);
				Assert.Contains(roots, r => Vector3.Distance(r.position, p.tr.position) < 1.5f);
				Hit(bot, p, 1000f);
				play.Run("wait 0.1");
				Assert.Equal(1, p.kills);

				GameManager.ins.photonT = 299f;
				play.Run("wait 2");
				Assert.Equal(GameManager.State.Finish, GameManager.ins.state);
				Assert.NotNull(play.Text("txt_titleBar"));
				Assert.Empty(StandIn.errors);
			}
		}

		// battle royale: bots fill the free places in the last seconds of waiting, each named in the chat as it connects; once
		// playing they are on their own (H), counted among the survivors, and fight
		[Fact]
		public void BattleRoyaleBotsJoinWhileWaitingAndFight()
		{
			using (var play = Enter(new Play(), "Battle royale"))
			{
				GameManager.ins.photonT = 25f;
				Assert.Contains(" connected.", Run(play, () => GameManager.ins.state == GameManager.State.Ready, 6f));
				Controllable[] bots = GameManager.ins.GetAliveCtrls().Where(c => c != Local).ToArray();
				Assert.True(bots.Length > 1);
				GameManager.ins.photonT = 59f;
				string shown = play.Run("wait 3");
				Assert.Contains("txt_mainMsg (text): Survivor : " + (bots.Length + 1), shown);
				Assert.All(bots, b => Assert.Equal(Faction.H, b.faction));
				Run(play, () => GameManager.ins.GetAliveCtrls().Count < bots.Length + 1, 60f);
				Assert.Empty(StandIn.errors);
			}
		}

		// battle royale: once the fight is ready, a loot box faced opens as a trade with what the round put in it, and its loot is taken
		[Fact]
		public void BattleRoyaleLootBoxOpensWithItsLoot()
		{
			using (var play = Enter(new Play(), "Battle royale"))
			{
				GameManager.ins.photonT = 28f;
				Run(play, () => GameManager.ins.state == GameManager.State.Ready, 4f);
				Container box = Object.FindObjectsOfType<Container>().First(b => b.thingSs.Any(s => s.path == "ammo_556"));
				Local.tr.position = Local.rg.position = box.transform.position - new Vector3(0f, 0f, 1.5f);
				Local.tr.rotation = Local.rg.rotation = Quaternion.identity;
				string shown = play.Run("wait 0.7", "click btn_interact", "wait 1");
				Assert.Contains("txt_othersName (text): Wooden box", shown);
				Assert.Contains("slot_others/usi(Clone)/txt_name", shown);
				int left = box.thingSs.Count;
				play.Run("drag slot_others/5.56mm rounds slot_inventory", "click btn_popupSlideYes");
				Assert.Contains(Local.s.thingSs, s => s.path == "ammo_556" && s.q == 30);
				Assert.Equal(left - 1, box.thingSs.Count);
				Assert.Empty(StandIn.errors);
			}
		}

		// wave: the ghouls of wave 1 spawn at the creatures' root once the wave starts, chase the player and spit at it; killed,
		// they go back to the pool and come again in wave 2; clearing the last wave shows the result
		[Fact]
		public void WavesOfCreaturesChaseAttackDieAndTheLastWaveWins()
		{
			using (var play = Enter(new Play(), "Creature waves"))
			{
				GameManager.ins.StopCoroutine("Ienum_waveAiPlayers");
				Assert.Equal((GameManager.State.Waiting, "Wave 1", "2"), (GameManager.ins.state, play.Text("txt_waveInfo"), play.Text("txt_time")));
				Assert.StartsWith("Round preparing - Waiting players", play.Text("txt_msg"));
				Assert.Contains("txt_msg (text): Wave 1 start", Run(play, () => GameManager.ins.state == GameManager.State.Playing, 16f));

				Run(play, () => Creatures().Length == 1);
				PawnCreature first = Creatures()[0];
				Assert.True(first.CompareTag("H") && first.faction == Faction.H && first.path == "Creatures/ghoul");
				Assert.True(SceneBase.ins.spawnRoots[Faction.H].Min(r => Vector3.Distance(first.tr.position, r.position)) < 1.5f);
				float far = Vector3.Distance(first.tr.position, Local.tr.position);
				Run(play, () => Local.hp.c < Local.hp.m);
				Assert.True(Vector3.Distance(first.tr.position, Local.tr.position) < far - 20f);

				Hit(first, Local, 1000f);
				Assert.Contains("txt_time (text): 1", play.Run("wait 0.5"));
				Run(play, () => Creatures().Length == 1);
				PawnCreature[] wave1 = { first, Creatures()[0] };
				Hit(wave1[1], Local, 1000f);
				string shown = play.Run("wait 1");
				Assert.Contains("txt_waveInfo (text): Wave 2", shown);
				Assert.Contains("txt_msg (text): Ready for wave 2", shown);
				Assert.Equal((2, GameManager.State.Waiting), (Local.kills, GameManager.ins.state));
				Assert.Equal(Local.scoreByDmg + Local.scoreByKill, Local.score, 3);   // each kill adds its own points
				play.Run("wait 5");
				Assert.Equal(wave1.OrderBy(c => c.GetInstanceID()), GameManager.ins.deadCreatures.OfType<PawnCreature>().OrderBy(c => c.GetInstanceID()));
				Assert.All(wave1, c => Assert.False(c.gameObject.activeSelf));

				GameManager.ins.photonT = 14f;   // the wait between waves in its last second
				Run(play, () => Creatures().Length == 2);
				Assert.Equal(wave1.OrderBy(c => c.GetInstanceID()), Creatures().OrderBy(c => c.GetInstanceID()));
				while (Local.kills < 5) { foreach (PawnCreature c in Creatures()) Hit(c, Local, 1000f); play.Run("wait 0.5"); }
				play.Run("wait 6");
				Assert.Equal((GameManager.State.Finish, "Success"), (GameManager.ins.state, play.Text("txt_titleBar")));
				Assert.Empty(StandIn.errors);
			}
		}

		// wave: with every player dead the round is lost; the message counts down to the result
		[Fact]
		public void WaveIsLostWhenEveryPlayerDies()
		{
			using (var play = Enter(new Play(), "Creature waves"))
			{
				GameManager.ins.StopCoroutine("Ienum_waveAiPlayers");
				Run(play, () => GameManager.ins.state == GameManager.State.Playing, 16f);
				Hit(Local, null, 1000f);
				Assert.Contains("txt_msg (text): All players Die (10)", play.Run("wait 0.5"));
				Assert.Equal(GameManager.Result.LoseSurvive, GameManager.ins.result);
				play.Run("wait 10");
				Assert.Equal((GameManager.State.Finish, "Failed"), (GameManager.ins.state, play.Text("txt_titleBar")));
				Assert.Empty(StandIn.errors);
			}
		}

		// creature waves: bots join the players' side in the last seconds of the wait, named in the chat, and clear the waves
		[Fact]
		public void WaveBotsJoinThePlayersAndClearTheWaves()
		{
			using (var play = Enter(new Play(), "Creature waves"))
			{
				System.Func<PawnHuman[]> bots = () => GameManager.ins.GetCtrls().OfType<PawnHuman>().Where(c => c != Local).ToArray();
				Assert.Contains("AI generated.", Run(play, () => bots().Length > 0, 20f));
				Assert.All(bots(), b => Assert.Equal(Faction.A, b.faction));
				Run(play, () => GameManager.ins.state == GameManager.State.Finish, 700f);
				Assert.Equal((0, GameManager.Result.WinSurvive), (Local.kills, GameManager.ins.result));
				Assert.True(bots().Sum(b => b.kills) > 0);
				Assert.Empty(StandIn.errors);
			}
		}

		// relic defence: the creatures go for the relics and spit at them; the mini quest tells of each relic lost, and losing
		// both loses the round; the next round heals them
		[Fact]
		public void RelicsTakeDamageTheMiniQuestFollowsAndLosingThemAllLosesTheRound()
		{
			using (var play = new Play())
			{
				string shown = Enter(play, "Relic defence").output.ToString();
				GameManager.ins.StopCoroutine("Ienum_waveAiPlayers");
				Assert.Contains("txt_toast (text): Protect the relics. (2/2)", shown);
				Relic[] relics = Stage.ins.relics["A"].ToArray();
				Assert.Equal(new[] { 200f, 200f }, relics.Select(r => r.hp.c));
				Run(play, () => Creatures().Length > 0, 20f);
				Assert.IsType<Relic>(Creatures()[0].target);
				Run(play, () => relics.Any(r => r.hp.c < 200f), 30f);

				PawnCreature ghoul = Creatures()[0];
				Hit(relics[0], ghoul, 500f);
				Assert.Contains("txt_toast (text): A relic was destroyed. (1/2 left)", play.Run("wait 0.2"));
				Hit(relics[1], ghoul, 500f);
				Assert.Contains("txt_toast (text): All relics destroyed. Mission failed.", play.Run("wait 0.2"));
				Assert.Equal(GameManager.Result.LoseRelic, GameManager.ins.result);
				Assert.True(Stage.ins.miniQuests[0].isFailed);
				play.Run("wait 11");
				Assert.Equal((GameManager.State.Finish, "Failed"), (GameManager.ins.state, play.Text("txt_titleBar")));
				Assert.All(relics, r => Assert.True(r.hp.c > 0f));
				Assert.False(Stage.ins.miniQuests[0].isFailed);
				Assert.Empty(StandIn.errors);
			}
		}

		// relic defence: the waves cleared with the relics standing win the round, which shows Success
		[Fact]
		public void RelicDefenceIsWonWhenTheWavesAreClearedWithTheRelicsStanding()
		{
			using (var play = Enter(new Play(), "Relic defence"))
			{
				GameManager.ins.StopCoroutine("Ienum_waveAiPlayers");
				Run(play, () => { foreach (PawnCreature c in Creatures()) Hit(c, Local, 1000f); return GameManager.ins.state == GameManager.State.Finish; }, 60f);
				Assert.Equal((GameManager.Result.WinRelic, "Success"), (GameManager.ins.result, play.Text("txt_titleBar")));
				Assert.Empty(StandIn.errors);
			}
		}

		// tutorial: offline, the player gets the training loadout instead of the profile's gear, and the stage quest is offered
		[Fact]
		public void TutorialPlaysOfflineWithTheTrainingLoadout()
		{
			using (var play = Enter(new Play(), "Tutorial"))
			{
				Assert.Equal(("4_tuto", true, GameManager.State.Playing), (play.Scene, PhotonNetwork.offlineMode, GameManager.ins.state));
				Assert.Equal(new[] { ("pistol_p9", 1, 0), ("knife_combat", 2, -1), ("ammo_9mm", 1000, -1) }, Local.s.thingSs.Select(s => (s.path, s.slot, s.btn)));
				Assert.Equal("pistol_p9", Local.btnThings[0].s.path);
				Assert.Equal(("P9 pistol", "Combat knife"), (play.Text("btn_shortCut1/txt_name"), play.Text("btn_shortCut2/txt_name")));
				Assert.Null(play.Text("btn_shortCut0/txt_name"));
				Assert.Equal("Target practice", play.Text("txt_questTitle"));
				Assert.Empty(StandIn.errors);
			}
		}

		// tutorial: the training loadout is the run's own: after the run the profile keeps its saved gear, with the tutorial's progress
		[Fact]
		public void TutorialKeepsTheSavedGearAndSavesItsProgress()
		{
			using (var play = Enter(new Play(), "Tutorial"))
			{
				play.Run("click btn_questRecieveOk", "wait 3");
				foreach (string t in new[] { "target0", "target1", "target2" }) Hit(play.Find<Destroyable>(t), Local, 200f);
				play.Run("wait 0.1", "key Escape", "click btn_quit", "click btn_popupYes", "wait 6");
				Assert.Equal("0_title", play.Scene);
				PawnS saved = Newtonsoft.Json.JsonConvert.DeserializeObject<User.S>(PlayerPrefs.GetString("userS")).pawnSs[0];
				Assert.Equal(1002, saved.stageIdx);
				Assert.Subset(saved.thingSs.Select(s => s.path).ToHashSet(), new[] { "rifle_m4", "grenade_frag", "armor_vest" }.ToHashSet());
				Assert.Empty(StandIn.errors);
			}
		}

		// destructibles: a training target shows its next look at each third of its hp lost, chips flying for three seconds, and is
		// gone at zero; destroying all three clears the stage quest, and the clear board shows the player's time
		[Fact]
		public void TargetsShowTheirDamageStagesAndBreakAndTheStageClearBoardShowsTheRecord()
		{
			using (var play = Enter(new Play(), "Tutorial"))
			{
				play.Run("click btn_questRecieveOk", "wait 3");
				Destroyable[] targets = Enumerable.Range(0, 3).Select(i => play.Find<Destroyable>("target" + i)).ToArray();
				Transform t0 = targets[0].transform;
				string Look() => string.Join(",", t0.Cast<Transform>().Where(m => m.name.StartsWith("mesh_") && m.gameObject.activeSelf).Select(m => m.name));
				int Debris() => Object.FindObjectsOfType<Rigidbody>().Count(r => r.name == "debris_wood(Clone)");
				Assert.Equal("mesh_whole", Look());

				Hit(targets[0], Local, 20f);
				play.Run("wait 0.1");
				Assert.Equal(("mesh_whole", 0), (Look(), Debris()));
				Hit(targets[0], Local, 20f);
				play.Run("wait 0.1");
				Assert.Equal(("mesh_cracked", 3), (Look(), Debris()));
				Hit(targets[0], Local, 40f);
				play.Run("wait 0.1");
				Assert.Equal("mesh_broken", Look());
				Hit(targets[0], Local, 40f);
				play.Run("wait 0.1");
				Assert.True(targets[0] == null);
				Assert.Single(Object.FindObjectsOfType<ParticleSystem>(), p => p.name == "burst_wood(Clone)");
				play.Run("wait 3");
				Assert.Equal(0, Debris());   // every burst's chips, the last one's too, go back to the pool
				Assert.Equal("Training target 1/3", QuestManager.ins.GetKillDescription(Local));

				Hit(targets[1], Local, 90f);
				Hit(targets[2], Local, 90f);
				play.Run("wait 0.1");
				Assert.Equal("Training complete", play.Text("txt_questTitle"));
				Assert.Matches(@"^1\. Lv\.1 " + User.ins.csd.nick + @"  0:[0-5]\d$", play.Text("root_lis/p_li(Clone)"));
				Assert.Empty(StandIn.errors);
			}
		}

		// race: the local ride is made through the waiting list at the team's start; when the race starts the list closes and the
		// ranking shows the racers
		[Fact]
		public void RaceMakesTheLocalRideThroughTheWaitingListAndShowsTheRanking()
		{
			using (var play = Enter(new Play(), "Race"))
			{
				var ride = Assert.IsType<RideCar>(GameManager.ins.localCtrl);
				Assert.Equal(ride, User.ins.ride);
				Assert.Equal("Rides/jeep", ride.path);
				Assert.Contains(SceneBase.ins.spawnRoots[Faction.A], r => Vector3.Distance(r.position, ride.tr.position) < 0.5f);
				Assert.Equal(("Waiting for the race", User.ins.csd.nick + " - Jeep"), (play.Text("txt_title"), play.Text("root_lis/p_li(Clone)")));

				Run(play, () => GameManager.ins.state == GameManager.State.Playing, 12f);
				play.Run("wait 0.5");
				Assert.Null(play.Text("root_lis/p_li(Clone)"));
				Assert.Equal(PhotonNetwork.player.NickName, play.Text("liRoot/li_racer(Clone)/txt_name"));
				Assert.Empty(StandIn.errors);
			}
		}
	}
}
