/*
 * Tests the title flow from boot to the lobby by driving a Play host with scripted commands and
 * checking shown texts, button states, saved prefs and the active scene. Most tests use a Play
 * with its own temporary data folder. Tests that need a saved profile run two hosts one after the
 * other on one shared folder, then delete it in finally.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	// J1-J3, J5, J11: the title flow from boot to the lobby.
	public class TitleTests
	{
		/// <summary>
		/// waits for the title, types a valid name, confirms it, then accepts the yes and OK
		/// popups; shared by the tests that need a named player
		/// </summary>
		static readonly string[] nickname = { "wait 3", "type if_input Rookie", "click btn_inputOk", "click btn_popupYes", "click btn_popupOk" };

		[Fact]
		public void ProfileSavedInTheFirstRunShowsInTheSecond()
		{
			// the folder is made here rather than by Play, so the first host's Dispose leaves it
			// for the second run to read
			string data = Path.Combine(Path.GetTempPath(), "game-test-" + System.Guid.NewGuid().ToString("N"));
			using (var first = Play.Again(data, "--title", "simple"))
			{
				first.Run(nickname);
				User.ins.AddGold(50);
				User.ins.SaveAllAndSync();
			}
			try
			{
				using (var second = Play.Again(data, "--title", "simple"))
				{
					second.Run("wait 3");
					Assert.Equal("Rookie", second.Text("txt_nick"));
					// the 50 gold added in the first run shows in this total, so the second run
					// loaded the saved gold rather than a fresh profile
					Assert.Equal("150G", second.Text("txt_gold"));
					// null means no nickname prompt is shown, since the saved nick was loaded
					Assert.Null(second.Text("txt_inputField"));
					Assert.Equal("Survivor", User.ins.s.pawnSs[0].name);
				}
			}
			finally { Directory.Delete(data, true); }
		}

		[Fact]
		public void NicknameOfOneCharacterIsRefusedThenTheNameIsSavedAtLevelOneAndConnects()
		{
			using (var play = new Play("--title", "simple"))
			{
				// "A" is one character, below the 2 to 16 range, so it is refused and the prompt
				// stays open
				string shown = play.Run("wait 3", "type if_input A", "click btn_inputOk");
				Assert.Contains("Enter 2 to 16 characters.", shown);
				// the field shows its placeholder again, so the refused name was not kept
				Assert.Equal("Nickname please", play.Text("txt_inputField"));

				play.Run("type if_input Rookie", "click btn_inputOk");
				Assert.Equal("Confirm 'Rookie' as a nickname?", play.Text("txt_popupYesNo"));
				play.Run("click btn_popupYes", "click btn_popupOk");
				Assert.Equal("Rookie", User.ins.csd.nick);
				Assert.Equal(1, User.ins.csd.lv);
				// the name must reach the saved "csd" JSON in PlayerPrefs, not only the profile in
				// memory
				Assert.Contains("\"nick\":\"Rookie\"", PlayerPrefs.GetString("csd"));
				Assert.Equal("Connecting", play.Text("txt_connectState"));
			}
		}

		[Fact]
		public void CancelledNicknamePromptComesBackWithAClickOnTheScreen()
		{
			using (var play = new Play("--title", "simple"))
			{
				play.Run("wait 3", "click btn_inputCancel");
				Assert.Null(play.Text("txt_inputField"));
				// a click at mid-screen (640, 360) brings the cancelled prompt back
				play.Run("mouse 640 360 click");
				Assert.Equal("Nickname please", play.Text("txt_inputField"));
			}
		}

		[Fact]
		public void LobbyConnectShowsRegionAndServerThenQuickPlayOpens()
		{
			using (var play = new Play())
			{
				// still connecting at 1.2 seconds, connected one second later, with the quick play
				// button enabled only then
				play.Run("wait 1.2");
				Assert.Equal("Connecting", play.Text("txt_connectState"));
				Assert.False(play.Find<Button>("btn_quickPlay").IsInteractable());
				play.Run("wait 1");
				Assert.Equal("Connected : EU - Outpost_mainServer", play.Text("txt_connectState"));
				Assert.True(play.Find<Button>("btn_quickPlay").IsInteractable());
			}
		}

		[Fact]
		public void OfflineTitleSaysSoAndStillOffersQuickPlay()
		{
			using (var play = new Play("--offline"))
			{
				string shown = play.Run("wait 3");
				Assert.Contains("Internet not connected. Proceed in offline mode.", shown);
				Assert.Equal("Offline mode", play.Text("txt_connectState"));
				Assert.True(play.Find<Button>("btn_quickPlay").IsInteractable());
			}
		}

		// the simple title offline goes on as it says: the nickname, then the modes
		[Fact]
		public void OfflineSimpleTitleAsksTheNicknameAndOffersTheModes()
		{
			using (var play = new Play("--title", "simple", "--offline"))
			{
				play.Run(nickname);
				Assert.Equal("Offline mode", play.Text("txt_connectState"));
				Assert.Equal("Select a game mode.", play.Text("txt_selectPopup"));
			}
		}

		// a named player offline: the stage list opens at once with every stage
		[Fact]
		public void OfflineStageTitleListsTheStages()
		{
			string data = Path.Combine(Path.GetTempPath(), "game-test-" + System.Guid.NewGuid().ToString("N"));
			// this run only names the player, so the offline run below skips the prompt and opens
			// the stage list
			using (var first = Play.Again(data, "--title", "simple"))
				first.Run(nickname);
			try
			{
				using (var second = Play.Again(data, "--title", "stages", "--offline"))
				{
					second.Run("wait 3");
					Assert.Equal(8, Object.FindObjectsOfType<UiPortalLi>().Length);
				}
			}
			finally { Directory.Delete(data, true); }
		}

		[Fact]
		public void StageListShowsLevelsLocksAndRoomsAndEntersTheChosenStage()
		{
			using (var play = new Play("--title", "stages"))
			{
				play.Run(nickname);
				play.Run("wait 3");
				var rows = Object.FindObjectsOfType<UiPortalLi>();
				Assert.Equal(8, rows.Length);
				UiPortalLi island = rows.Single(r => r.txt_title.text == "Island");
				Assert.Equal("Lv.5 ~ Lv.40", island.txt_lv.text);
				// Island starts at Lv.5 and the new profile is level 1, so Island shows locked
				// while Factory does not
				Assert.True(island.img_lock.gameObject.activeSelf);
				Assert.False(rows.Single(r => r.txt_title.text == "Factory").img_lock.gameObject.activeSelf);
				Assert.Equal("Rooms : 0", island.txt_roomCnt.text);

				play.Run("click Island", "wait 10");
				Assert.Equal("2_br", play.Scene);
				Assert.Equal("br_island", SceneControl.ins.stage.name);
			}
		}

		[Fact]
		public void ServerPanelCountsPlayersAndLeaderboardNeedsGooglePlay()
		{
			using (var play = new Play())
			{
				play.Run("wait 5");
				// newlines in the panel become " | " so the whole status compares as one line
				Assert.Equal("Status >> | Player in Server : 1 | Player on Gaming : 0 | Sever : eu", play.Text("txt_info").Replace("\n", " | "));
				Assert.Contains("Google play service not connected.", play.Run("click btn_ranking"));
			}
		}
	}
}
