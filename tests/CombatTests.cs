using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	// J19 damage, death, respawn and scores; J20 the round's result and rewards. Hits are dealt as the guns deal them: a shot of the
	// rifle's ammo from the pool, Init with its DmgInfo, flying into a hit box.
	public class CombatTests
	{
		static Play Enter(Play play)
		{
			play.Run("wait 3", "click btn_quickPlay", "click Team death match", "wait 12");
			return play;
		}

		static PawnHuman Local => (PawnHuman)GameManager.ins.localCtrl;

		// the first bot (on the other team), made to stand still behind the local pawn, out of its sight and aim
		static PawnHuman StillBot(Play play)
		{
			while (!GameManager.ins.GetCtrls().Any(c => c.pView.isSceneView)) play.Run("wait 0.5");
			var bot = (PawnHuman)GameManager.ins.GetCtrls().First(c => c.pView.isSceneView);
			bot.ai.enabled = false;
			bot.ai.StopAllCoroutines();
			bot.tr.position = Local.tr.position - Local.tr.forward * 3f;
			bot.tr.rotation = Local.tr.rotation;
			play.Run("wait 0.2");
			return bot;
		}

		static ActorHitBox Box(Controllable c, string name) => c.GetComponentsInChildren<ActorHitBox>(true).Concat(c.body.GetComponentsInChildren<ActorHitBox>())
			.First(b => b.name == name);

		// a shot fired by `from` a metre in front of the hit box (or behind it), straight at it
		static void Shoot(Controllable from, ActorHitBox box, float dmg, float crtRate = 1f, float offensePoint = 10f, bool fromBehind = false)
		{
			Vector3 dir = box.transform.root.forward * (fromBehind ? -1f : 1f);
			Shot shot = PoolManager.ins.GetShot(Resources.Load<Ammo>("ammo_556").p_shot, box.transform.position + dir, Quaternion.LookRotation(-dir));
			shot.Init(new DmgInfo { dmg = dmg, from = from, speed = 400f, crtRate = crtRate, offensePoint = offensePoint });
		}

		// the hp a hit takes from `c`, and the hit mark the local player's cross hair shows for it
		static (float lost, string mark) Hit(Play play, Controllable c, System.Action shoot)
		{
			float hp = c.hp.c;
			shoot();
			play.Run("wait 0.1");
			return (hp - c.hp.c, play.Find<Image>("img_hitMark").sprite.name);
		}

		static float Flat(Vector3 a, Vector3 b) => Vector3.Distance(new Vector3(a.x, 0f, a.z), new Vector3(b.x, 0f, b.z));

		// J19: a headshot doubles a hit, never also critical, and shows its hit mark; the bot's kill is counted, the dead player
		// watches the killer, then respawns; the player's kill is counted and shown in a popup, the mini score and the player list
		[Fact]
		public void ShotsHurtAndKillTheDeadWatchTheKillerAndRespawnAndTheScoresShow()
		{
			using (var play = Enter(new Play()))
			{
				PawnHuman p = Local, bot = StillBot(play);
				var (lost, mark) = Hit(play, bot, () => Shoot(p, Box(bot, "hitBox_head"), 10f, 1.5f));
				Assert.InRange(lost, 17.9f, 22.1f);
				Assert.Equal("spr_hitMark_headShot", mark);
				Assert.Equal("Lv.1 AI", play.Text("CrossHair/txt_hittedName"));
				Assert.Equal(lost * 0.5f, p.scoreByDmg, 2);

				Shoot(bot, Box(p, "hitBox_chest"), 500f);
				string shown = play.Run("wait 0.1");
				Assert.Equal((Controllable.State.Dead, 1, 1), (p.state, p.deaths, bot.kills));
				Assert.Equal("1", play.Text("txt_score" + bot.faction));
				Assert.Contains("Lv.1 AI killed Lv.1 notInit", shown);
				Assert.Null(play.Text("freeCam/txt_name"));

				play.Run("wait 6");
				Assert.Equal("Lv.1 AI killed you.", play.Text("freeCam/txt_name"));
				Assert.StartsWith("1K / 0D, Score : ", play.Text("freeCam/txt_record"));
				Transform cam = FreeCam.ins.camTr;
				Assert.False(p.control.curCam.cam.gameObject.activeInHierarchy);
				Assert.True(Vector3.Distance(cam.position, bot.body.tr.position + bot.body.tr.rotation * new Vector3(0.4f, 1.1f, -2f)) < 0.2f);

				play.Run("wait 4.5");
				Assert.Null(play.Text("freeCam/txt_name"));
				Assert.True(p.control.curCam.cam.gameObject.activeInHierarchy);
				Assert.Equal(p.hp.m, p.hp.c);
				Assert.Contains(SceneBase.ins.spawnRoots[p.faction], r => Flat(r.position, p.tr.position) < 0.1f);

				Shoot(p, Box(bot, "hitBox_chest"), 500f);
				shown = play.Run("wait 0.1");
				Assert.Equal((1, 1), (p.kills, bot.deaths));
				Assert.Equal(("Lv.1 AI", "Score +103"), (play.Text("txt_killedName"), play.Text("txt_killReward0")));
				Assert.Equal(103f, p.scoreByKill, 3);
				Assert.Equal(p.scoreByDmg + p.scoreByKill, p.score);
				Assert.Contains("Lv.1 notInit killed Lv.1 AI", shown);
				var row = play.Find<UiMiniScore>("UiMiniScore").GetComponentsInChildren<Text>().First(t => t.name == "txt_name" && t.text == "Lv.1 notInit").transform.parent;
				Assert.Equal(p.score.ToString("N0"), row.Find("txt_score").GetComponent<Text>().text);

				shown = play.Run("key Escape");
				Assert.Equal(2, shown.Split('\n').Count(l => l.Contains("li_player(Clone)/txt_record0") && l.EndsWith("1K / 1D")));
				Assert.Empty(StandIn.errors);
			}
		}

		// J19: a death with no killer (a trap's or a zone's hit, from no one, past any guard) is counted; no one is watched, and the
		// player respawns
		[Fact]
		public void ADeathWithoutAKillerIsCountedAndRespawnsWithNoOneToWatch()
		{
			using (var play = Enter(new Play()))
			{
				PawnHuman p = Local;
				StillBot(play);
				Box(p, "hitBox_chest").SendMessage("OnHit", new DmgInfo { dmg = 500f, offensePoint = 500f });
				Assert.Contains("Lv.1 notInit died.", play.Run("wait 0.1"));
				Assert.Equal((Controllable.State.Dead, 1), (p.state, p.deaths));
				play.Run("wait 6");
				Assert.Null(play.Text("freeCam/txt_name"));
				play.Run("wait 4.5");
				Assert.Equal(p.hp.m, p.hp.c);
				Assert.True(p.control.curCam.cam.gameObject.activeInHierarchy);
				Assert.Empty(StandIn.errors);
			}
		}

		// J19 rules: the chest box keeps a hit (critical at the rate of a critical shot), the legs take 0.7; a knife held in defence
		// shows its shield, on which a hit is blocked and the attacker's blow bounces off, and guards a hit from behind whose offence
		// point is not above its defence point
		[Fact]
		public void HitBoxesScaleTheHitAndDefenceBlocks()
		{
			using (var play = Enter(new Play()))
			{
				PawnHuman p = Local, bot = StillBot(play);
				var (lost, mark) = Hit(play, bot, () => Shoot(p, Box(bot, "hitBox_chest"), 10f, 1.5f));
				Assert.InRange(lost, 13.4f, 16.6f);
				Assert.Equal("spr_hitMark_critical", mark);
				(lost, mark) = Hit(play, bot, () => Shoot(p, Box(bot, "hitBox_legs"), 10f));
				Assert.InRange(lost, 6.2f, 7.8f);
				Assert.Equal("spr_hitMark_normal", mark);

				play.Run("click Combat knife", "wait 1.5", "click tg_guard");
				Assert.Equal("knife_combat", p.btnThings[0].s.path);
				Assert.True(p.shieldBoxCol.gameObject.activeInHierarchy);
				(lost, _) = Hit(play, p, () => Shoot(bot, Box(p, "shieldBoxCol"), 30f, offensePoint: 40f));
				Assert.Equal(0f, lost, 1);
				Assert.True(bot.anim.GetCurrentAnimatorStateInfo(1).IsName("melee001_blocked"));
				(lost, _) = Hit(play, p, () => Shoot(bot, Box(p, "hitBox_chest"), 30f, offensePoint: 15f, fromBehind: true));
				Assert.Equal(0f, lost, 1);
				(lost, _) = Hit(play, p, () => Shoot(bot, Box(p, "hitBox_chest"), 30f, offensePoint: 40f, fromBehind: true));
				Assert.InRange(lost, 26.9f, 33.1f);
				play.Run("click tg_guard");
				Assert.False(p.shieldBoxCol.gameObject.activeInHierarchy);
				Assert.Empty(StandIn.errors);
			}
		}

		// J20: at the round's end the result ranks the players by score (damage and kills, a bonus to the first), gives the local
		// player gold and exp, counts the kills and deaths, levels up and ranks up the profile, shows both and saves
		[Fact]
		public void TheResultRanksThePlayersAndTheRewardLevelsAndRanksUpTheSavedProfile()
		{
			using (var play = new Play())
			{
				play.Run("wait 3");
				User.ins.AddExpAndIsLvUp(440f);   // level 4, some points short of level 5
				float gold = User.ins.csd.gold;
				Enter(play);
				PawnHuman p = Local, bot = StillBot(play);
				Shoot(p, Box(bot, "hitBox_chest"), 500f);
				Shoot(bot, Box(p, "hitBox_chest"), 500f);
				play.Run("wait 0.1");
				Assert.Equal((1, 1, 1, 1), (p.kills, p.deaths, bot.kills, bot.deaths));
				// a lost round has no team bonus; the first of the list gets a ranking bonus of 30%
				float total = (p.scoreByDmg + p.scoreByKill) * 1.3f;

				GameManager.ins.photonT = 297f;
				play.Run("wait 4");
				Assert.Equal("Your team lost", play.Text("txt_titleBar"));
				string shown = play.Run("wait 2");
				string[] Row(int n) => new[] { "txt_ranking", "txt_lv", "txt_name", "txt_kd", "txt_score" }
					.Select(t => shown.Split('\n').First(l => l.Contains("li_result(Clone)/" + t + (n > 1 ? " #" + n : "") + " (text)")).Split(": ").Last()).ToArray();
				Assert.Equal(new[] { "1", "Lv.4", "notInit", "1K / 1D", Mathf.RoundToInt(total).ToString("N0") }, Row(1));
				Assert.Equal(new[] { "2", "Lv.1", "AI", "1K / 1D", "0" }, Row(2));
				Assert.Equal((total * 0.09f).ToString("N0"), play.Text("txt_rewardGold"));

				play.Run("wait 10");
				Assert.Equal(gold + total * 0.09f, User.ins.csd.gold, 2);
				Assert.Equal(440f + total * 0.18f, User.ins.csd.exp, 2);
				Assert.Equal((5, 1, 1, 1), (User.ins.csd.lv, User.ins.csd.rank, User.ins.csd.kills, User.ins.csd.deaths));
				Assert.Equal("5", play.Text("rt_lvUpPopup/txt_lv"));
				Assert.Contains("\"lv\":5,", PlayerPrefs.GetString("csd"));
				Assert.Contains("\"rank\":1,", PlayerPrefs.GetString("csd"));
				play.Run("wait 4");
				Assert.Equal("Rank 2", play.Text("rt_rankUpPopup/txt_rank"));
				Assert.Empty(StandIn.errors);
			}
		}

		// J20 rules: the level grows with the exp (level n from (20(n-1))^1.4 exp); the rank is the highest whose level and
		// kill/death ratio (capped at 1, deaths at least 1) are met, and only a higher rank is a rank-up
		[Fact]
		public void LevelsAndRanksFollowTheirThresholds()
		{
			using (var play = new Play())
			{
				play.Run("wait 3");
				User u = User.ins;
				Assert.Equal((false, 1), (u.AddExpAndIsLvUp(66f), u.csd.lv));
				Assert.Equal((true, 2), (u.AddExpAndIsLvUp(1f), u.csd.lv));
				Assert.Equal((true, 4), (u.AddExpAndIsLvUp(394f), u.csd.lv));
				(u.csd.kills, u.csd.deaths) = (3, 0);
				Assert.Equal((false, 0), (u.CheckAndIsRankUp(), u.csd.rank));
				Assert.Equal((true, 5), (u.AddExpAndIsLvUp(1f), u.csd.lv));
				(u.csd.kills, u.csd.deaths) = (2, 5);
				Assert.Equal((false, 0), (u.CheckAndIsRankUp(), u.csd.rank));
				u.csd.deaths = 4;
				Assert.Equal((true, 1), (u.CheckAndIsRankUp(), u.csd.rank));
				u.AddExpAndIsLvUp(1437f - u.csd.exp);
				Assert.Equal((10, false, 1), (u.csd.lv, u.CheckAndIsRankUp(), u.csd.rank));
				u.csd.kills = 4;
				Assert.Equal((true, 2), (u.CheckAndIsRankUp(), u.csd.rank));
				u.csd.deaths = 5;
				Assert.Equal((false, 1), (u.CheckAndIsRankUp(), u.csd.rank));
			}
		}
	}
}
