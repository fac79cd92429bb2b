/*
 * Plays a team death match through Play and reads a bot's behaviour from the ammo left in its
 * magazine: a lower count means it fired. Each test keeps one enemy bot active, parks the local
 * pawn, then moves pawns or fires a pooled shot at the bot and waits.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
	// J21: bots roam, find an enemy, aim and shoot, and answer when attacked.
	public class BotTests
	{
		/// <summary>
		/// The local controllable is cast to PawnHuman, so these tests assume the player's pawn is
		/// human.
		/// </summary>
		static PawnHuman Local => (PawnHuman)GameManager.ins.localCtrl;

		// an enemy bot, with every other bot stopped and sent to a far corner
		static PawnHuman EnemyBotAlone(Play play)
		{
			play.Run("wait 3", "click btn_quickPlay", "click Team death match", "wait 12");
			while (!GameManager.ins.GetCtrls().Any(c => c.pView.isSceneView && c.faction != Local.faction)) play.Run("wait 0.5");
			var bots = GameManager.ins.GetCtrls().Where(c => c.pView.isSceneView).Cast<PawnHuman>().ToList();
			var bot = bots.First(c => c.faction != Local.faction);
			foreach (var other in bots.Where(b => b != bot))
			{
				// Both the AI component and its running coroutines are stopped, so a routine
				// already in flight cannot move the bot back.
				other.ai.enabled = false;
				other.ai.StopAllCoroutines();
				// Bots are spaced 2 apart along x from -90, so the bot at list index 3 stands at
				// (-84, 0, -90), and they stay clear of each other.
				other.tr.position = new Vector3(-90f + bots.IndexOf(other) * 2f, 0f, -90f);
			}
			return bot;
		}

		/// <summary>
		/// Reads the AmmoInMag value of the bot's first button item, the held gun.
		/// </summary>
		static float Mag(PawnHuman bot) => ActorStatic.Get(bot.btnThings[0].s.datas, ActorData.Type.AmmoInMag).v;

		[Fact]
		public void BotRoamsThenFindsTheEnemyInRangeAndShootsAtIt()
		{
			using (var play = new Play())
			{
				PawnHuman bot = EnemyBotAlone(play);
				// The local pawn starts in the far opposite corner, so the roaming is not a
				// reaction to it.
				Local.tr.position = new Vector3(90f, 0f, 90f);
				Vector3 from = bot.tr.position;
				play.Run("wait 6");
				Assert.True(Vector3.Distance(from, bot.tr.position) > 1f, "the bot roams");

				float mag = Mag(bot);
				// Twelve units straight ahead along the bot's facing puts the enemy in front of it
				// and in range.
				Local.tr.position = bot.tr.position + bot.tr.forward * 12f;
				play.Run("wait 4");
				Assert.True(Mag(bot) < mag, "the bot shoots at the enemy it found");
			}
		}

		[Fact]
		public void BotShotFromBeyondItsSightTurnsOnTheAttacker()
		{
			using (var play = new Play())
			{
				PawnHuman bot = EnemyBotAlone(play);
				// The two pawns stand 45 apart along z, a distance the assertion below requires to
				// be beyond the bot's sight.
				bot.tr.position = new Vector3(60f, 0f, 60f);
				Local.tr.position = new Vector3(60f, 0f, 15f);
				play.Run("wait 2");
				float mag = Mag(bot);
				play.Run("wait 2");
				Assert.Equal(mag, Mag(bot));                              // beyond its sight it does not shoot

				// The chest box is searched for both under the pawn and under its separate body.
				ActorHitBox chest = bot.GetComponentsInChildren<ActorHitBox>(true).Concat(bot.body.GetComponentsInChildren<ActorHitBox>()).First(b => b.name == "hitBox_chest");
				Vector3 dir = (chest.transform.position - Local.tr.position).normalized;
				// The shot starts one unit before the chest and flies along the line from the
				// local pawn, so it hits at once and seems to come from there.
				Shot shot = PoolManager.ins.GetShot(Resources.Load<Ammo>("ammo_556").p_shot, chest.transform.position - dir, Quaternion.LookRotation(dir));
				// Setting from to Local names the player as the attacker the bot should turn on.
				shot.Init(new DmgInfo { dmg = 5f, from = Local, speed = 400f, crtRate = 1f, offensePoint = 10f });
				play.Run("wait 4");
				Assert.True(Mag(bot) < mag, "the bot fires back at its attacker");
			}
		}
	}
}
