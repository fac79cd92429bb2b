using System.IO;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;
using Xunit;

namespace Tests
{
	// J14-J16: the team death match stage after title, quick play, Team death match.
	public class StageTests
	{
		static Play Enter(Play play)
		{
			play.Run("wait 3", "click btn_quickPlay", "click Team death match", "wait 12");
			return play;
		}

		static PawnHuman Local => (PawnHuman)GameManager.ins.localCtrl;

		static float Flat(Vector3 a, Vector3 b) => Vector3.Distance(new Vector3(a.x, 0f, a.z), new Vector3(b.x, 0f, b.z));

		static float Turn(float from, float to) => ((to - from) % 360f + 540f) % 360f - 180f;

		static bool AtSpawnRoot(Controllable c, float within) => SceneBase.ins.spawnRoots[c.faction].Any(r => Flat(r.position, c.tr.position) < within);

		// J14: the room holds the round's properties; the round runs to its end, shows the result, gives the reward and starts anew
		[Fact]
		public void RoundRunsToTheResultGivesTheRewardAndStartsAgain()
		{
			using (var play = Enter(new Play()))
			{
				Hashtable room = PhotonNetwork.room.CustomProperties;
				Assert.Equal(("tdm_factory", Stage.Mode.TeamDeathMatch, 0, 0), ((string)room["stage"], (Stage.Mode)room["mode"], (int)room["aScore"], (int)room["rScore"]));
				Assert.Equal(GameManager.State.Playing, GameManager.ins.state);
				Assert.StartsWith("4:5", play.Text("txt_time"));

				Local.scoreByDmg = 200f;          // as the damage the player dealt would score
				GameManager.ins.photonT = 297f;   // the round clock in its last seconds
				Assert.Contains("txt_msg (text): Round end in 1 seconds.", play.Run("wait 4"));
				Assert.Equal(GameManager.State.Finish, GameManager.ins.state);
				Assert.Equal("Draw", play.Text("txt_titleBar"));
				Assert.False(Local.enabled);

				float gold = User.ins.csd.gold;
				string shown = play.Run("wait 11");
				Assert.Contains("li_result(Clone)/txt_score (text): 260", shown);
				Assert.Equal(gold + 260f * 0.09f, User.ins.csd.gold, 3);
				Assert.Equal(260f * 0.18f, User.ins.csd.exp, 3);
				Assert.Contains("\"exp\":46.8", PlayerPrefs.GetString("csd"));
				Assert.Null(play.Text("txt_titleBar"));

				play.Run("wait 6");
				Assert.Equal(GameManager.State.Playing, GameManager.ins.state);
				Assert.InRange(GameManager.ins.photonT, 0f, 5f);
				Assert.True(Local.enabled);
				Assert.True(AtSpawnRoot(Local, 0.1f));
			}
		}

		// J14: the player list's ranking button asks for the leaderboard; its quit asks, leaves the room and the title comes back
		[Fact]
		public void PlayerListQuitAsksLeavesTheRoomAndTheTitleComesBack()
		{
			using (var play = Enter(new Play()))
			{
				play.Run("key Escape");
				Assert.Contains("txt_toast (text): Google play service not connected.", play.Run("click btn_globalRanking"));
				Assert.Contains("txt_popupYesNo (text): Do you want to quit?", play.Run("click btn_quit"));
				play.Run("click btn_popupYes", "wait 6");
				Assert.Equal(("0_title", false), (play.Scene, PhotonNetwork.inRoom));
				Assert.Empty(StandIn.errors);
			}
		}

		// J15: the local pawn is made from the saved profile and stands at a spawn root of its faction, on the ground, with its gear
		[Fact]
		public void LocalPawnSpawnsFromTheSavedProfileAtItsFactionsRoot()
		{
			string data = Path.Combine(Path.GetTempPath(), "game-test-" + System.Guid.NewGuid().ToString("N"));
			try
			{
				using (var first = Play.Again(data))
				{
					first.Run("wait 3");
					User.ins.csd.nick = "Rookie";
					User.ins.AddExpAndIsLvUp(500f);
					User.ins.s.pawnSs[0].skinIdx = 1;
					User.ins.SaveAllAndSync();
				}
				using (var play = Enter(Play.Again(data)))
				{
					PawnHuman p = Local;
					Assert.Equal("localPlayer", p.name);
					Assert.Equal(("Rookie", 5), (p.s.name, p.s.l));
					Assert.Equal("Lv.5 Rookie", p.uiMarkCtrl.displayedName);
					Assert.Equal("Skin/survivor_urban", p.skin.path);
					Assert.Equal(new[] { "rifle_m4", "pistol_p9", "knife_combat", "grenade_frag", "armor_vest", "skill_battlecry" }, p.slots.Select(x => x.si.s.path));
					Assert.Equal("rifle_m4", p.btnThings[0].s.path);
					Assert.Equal(p.faction.ToString(), p.tag);
					Assert.True(AtSpawnRoot(p, 0.1f));
					Assert.InRange(p.tr.position.y, -0.05f, 0.05f);
					Assert.Equal(Vector3.zero, p.rg.velocity);
					Assert.Equal("Lv.5 Rookie", play.Text("li_score(Clone)/txt_name"));
					Assert.Equal("M4 rifle", play.Text("btn_shortCut0/txt_name"));
					Assert.Empty(StandIn.errors);
				}
			}
			finally { Directory.Delete(data, true); }
		}

		// J15: a pawn whose gear all lies unequipped spawns empty-handed; attack and reload with the empty hand do nothing
		[Fact]
		public void APawnWithNoGearEquippedSpawnsEmptyHanded()
		{
			using (var play = new Play())
			{
				play.Run("wait 3");
				foreach (SlotItemS t in User.ins.s.pawnSs[0].thingSs) t.slot = 1000;
				play.Run("click btn_quickPlay", "click Team death match", "wait 12");
				Assert.True(Local.gameObject.activeSelf && AtSpawnRoot(Local, 0.1f));
				Assert.Null(Local.btnThings[0]);
				play.Run("click tg_attack", "click tg_attack", "key R", "wait 0.5");
				Assert.Empty(StandIn.errors);
			}
		}

		// J15: bots join every 15 seconds, on the team with fewer players, each at its team's spawn root and driven by its AI
		[Fact]
		public void BotsSpawnOnBothTeams()
		{
			using (var play = Enter(new Play()))
			{
				string shown = "";
				Controllable[] Bots() => GameManager.ins.GetCtrls().Where(c => c.pView.isSceneView).ToArray();
				for (int n = 1; n <= 3; n++)
				{
					while (Bots().Length < n) shown += play.Run("wait 0.5");
					Controllable bot = Bots().Last();
					Assert.True(AtSpawnRoot(bot, 3f));
					Assert.Equal(bot.faction.ToString(), bot.tag);
					Assert.True(bot.ai.enabled);
				}
				Assert.Equal(new[] { Faction.A, Faction.R }, Bots().Select(b => b.faction).Distinct().OrderBy(f => f));
				Assert.NotEqual(Local.faction, Bots()[0].faction);
				Assert.Equal(4, GameManager.ins.GetExposedCtrls().Count);
				Assert.Contains("li_score(Clone)/txt_name #4 (text): Lv.1 AI", shown);
				Assert.Contains("AI generated.", shown);
				Assert.Empty(StandIn.errors);
			}
		}

		// J16: keys move the pawn on the ground, the mouse turns and tilts the view, the camera follows; space jumps; crouch; the dash
		// moves it on, as the screen's position line shows
		[Fact]
		public void KeysAndMouseMoveLookJumpCrouchAndDash()
		{
			using (var play = Enter(new Play()))
			{
				PawnHuman p = Local;
				Transform cam = p.control.curCam.cam.transform;
				Vector3 from = p.tr.position, forward = p.tr.forward;
				play.Run("key W 1");
				Assert.InRange(Vector3.Dot(p.tr.position - from, forward), 3f, 3.6f);
				Assert.InRange(p.tr.position.y, -0.05f, 0.05f);
				Assert.True(Flat(cam.position, p.tr.position) < 0.3f && cam.position.y > 1.2f);

				float yaw = p.tr.eulerAngles.y;
				play.Run("mouse 900 400", "mouse 900 400 down", "mouse 950 400", "mouse 950 400 up", "wait 1");
				Assert.InRange(Turn(yaw, p.tr.eulerAngles.y), 20f, 90f);
				Assert.True(Vector3.Dot(cam.forward, p.tr.forward) > 0.9f);
				play.Run("mouse 900 400", "mouse 900 400 down", "mouse 900 430", "mouse 900 430 up", "wait 1");
				Assert.True(cam.forward.y > 0.3f);

				play.Run("key Space", "wait 0.3");
				Assert.True(p.tr.position.y > 1f && p.rg.velocity.y > 0f);
				Assert.True(cam.position.y > p.tr.position.y + 1f);
				play.Run("wait 2");
				Assert.InRange(p.tr.position.y, -0.05f, 0.05f);

				play.Run("click tg_crouch");
				Assert.Equal((Controllable.State.Crouch, 0.6f), (p.state, p.GetComponent<CapsuleCollider>().height));
				play.Run("click tg_crouch");
				Assert.Equal((Controllable.State.Idle, 1.8f), (p.state, p.GetComponent<CapsuleCollider>().height));

				from = p.tr.position;
				play.Run("click btn_dash");
				Assert.True(p.anim.GetCurrentAnimatorStateInfo(0).IsName("Dash"));
				play.Run("wait 1");
				Assert.InRange(Vector3.Dot(p.tr.position - from, p.tr.forward), 3f, 5f);
				Assert.Contains(string.Format(System.Globalization.CultureInfo.InvariantCulture, "[player] position ({0:0.0}, {1:0.0}, {2:0.0}) heading {3:0}",
					p.tr.position.x, p.tr.position.y, p.tr.position.z, p.tr.eulerAngles.y), play.Run("screen"));
				Assert.Empty(StandIn.errors);
			}
		}

		// J16: sprinting runs faster than walking and drains stamina; run dry, the pawn is exhausted for a while, then stamina comes back
		[Fact]
		public void SprintDrainsStaminaUntilExhaustedThenItRegenerates()
		{
			using (var play = Enter(new Play()))
			{
				GameManager.ins.StopCoroutine("IEnum_tdmAi");   // no bots: their guns would stop the runner in the middle of the field
				PawnHuman p = Local;
				Vector3 from = p.tr.position;
				play.Run("key LeftShift 1");
				Assert.InRange(Flat(from, p.tr.position), 4.5f, 5.2f);
				Assert.InRange(p.stamina.c, p.stamina.m - 16f, p.stamina.m - 14f);
				string shown = play.Run("key LeftShift 7");
				Assert.Contains("img_staminaBar (bar): 0.", shown);
				Assert.Equal((Controllable.State.Idle, 0f), (p.state, p.stamina.c));
				play.Run("key LeftShift 1");
				Assert.Equal((Controllable.State.Idle, 0f), (p.state, p.stamina.c));
				play.Run("wait 5");
				Assert.True(p.stamina.c > 0f);
				play.Run("wait 8");
				Assert.Equal(p.stamina.m, p.stamina.c);
			}
		}

		// J16 under --android: a finger on the left half moves the pawn, one on the right half turns it; the on-screen sprint and jump
		[Fact]
		public void TouchMovesTurnsSprintsAndJumpsUnderAndroid()
		{
			using (var play = Enter(new Play("--android")))
			{
				PawnHuman p = Local;
				Assert.IsType<JInputDualTouch>(p.control.curInput);
				Vector3 from = p.tr.position, forward = p.tr.forward;
				play.Run("touch 0 200 200 began", "touch 0 200 300 moved", "wait 1", "touch 0 200 300 ended", "wait 0.2");
				Assert.InRange(Vector3.Dot(p.tr.position - from, forward), 3f, 3.8f);
				Assert.Equal(Vector2.zero, p.control.curInput.move);

				float yaw = p.tr.eulerAngles.y;
				play.Run("touch 1 900 300 began", "touch 1 950 300 moved", "touch 1 950 300 ended", "wait 1");
				Assert.True(Turn(yaw, p.tr.eulerAngles.y) > 10f);

				play.Run("click tg_sprint", "wait 1");
				Assert.Equal(Controllable.State.Sprint, p.state);
				Assert.True(p.stamina.c < p.stamina.m);
				play.Run("click tg_sprint", "click btn_jump", "wait 0.3");
				Assert.Equal(Controllable.State.Idle, p.state);
				Assert.True(p.tr.position.y > 1f);
				Assert.Empty(StandIn.errors);
			}
		}
	}
}
