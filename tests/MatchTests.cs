/*
 * Drives matchmaking from the title's mode list into a stage scene and checks the Photon room that
 * results. One test reads the loading screen's messages; the other two first put a room made by
 * another client in place with PhotonNetwork.StandInRoomOfAnotherClient. Room builds that room's
 * options. The tests then check the room's custom properties, its name and player count, or the
 * update popup.
 */
using ExitGames.Client.Photon;
using Xunit;

namespace Tests
{
	// J4: mode select and matchmaking into a stage scene, where GameManager makes or joins the room.
	public class MatchTests
	{
		[Fact]
		public void QuickPlayModeGoesThroughTheLoadingScreenIntoItsStageRoom()
		{
			using (var play = new Play())
			{
				// Quick play lists the modes as li_mode rows; clicking a row's name starts the
				// search.
				Assert.Contains("li_mode(Clone)/txt_name (text): Team death match", play.Run("wait 3", "click btn_quickPlay"));
				string shown = play.Run("click Team death match", "wait 2");
				Assert.Contains("txt_progress (text): Serching a game room...", shown);
				Assert.Contains("txt_gameTip", shown);
				shown = play.Run("wait 8");
				Assert.Contains("txt_progress (text): Loading a stage...", shown);
				Assert.Contains("[scene] 1_tdm", shown);
				Assert.True(PhotonNetwork.inRoom);
				Assert.Equal("tdm_factory", PhotonNetwork.room.CustomProperties["stage"]);
				Assert.Equal(Stage.Mode.TeamDeathMatch, PhotonNetwork.room.CustomProperties["mode"]);
				// Unity's bool conversion of these objects confirms that the three singletons
				// still exist after the scene change.
				Assert.True(User.ins && App.ins && SceneControl.ins);
			}
		}

		[Fact]
		public void SimpleTitleModePopupJoinsTheRoomOfThatModeAnotherClientMade()
		{
			using (var play = new Play("--title", "simple"))
			{
				play.Run("wait 3", "type if_input Rookie", "click btn_inputOk", "click btn_popupYes", "click btn_popupOk", "wait 1");
				// The other client's room, made at version 1.0 for team death match, is the one
				// joined; the player count of 2 includes that client.
				PhotonNetwork.StandInRoomOfAnotherClient("room7", Room("tdm_factory", Stage.Mode.TeamDeathMatch, 1.0f));
				play.Run("click Team death match", "wait 12");
				Assert.Equal("1_tdm", play.Scene);
				Assert.Equal("room7", PhotonNetwork.room.Name);
				Assert.Equal(2, PhotonNetwork.room.PlayerCount);
			}
		}

		[Fact]
		public void RoomOfANewerVersionAsksForTheUpdateInsteadOfPlaying()
		{
			using (var play = new Play())
			{
				play.Run("wait 3");
				// A room made at version 1.1 makes quick play show the update popup, and the game
				// stays in 0_title.
				PhotonNetwork.StandInRoomOfAnotherClient("room9", Room("br_island", Stage.Mode.BattleRoyal, 1.1f));
				play.Run("click btn_quickPlay", "click Team death match", "wait 8");
				Assert.StartsWith("Please Update new version.", play.Text("txt_popupOk"));
				Assert.Equal("0_title", play.Scene);
			}
		}

		/// <summary>
		/// CustomRoomPropertiesForLobby lists the keys that Photon exposes to lobby listings; these
		/// are the keys a client reads before joining.
		/// </summary>
		static RoomOptions Room(string stage, Stage.Mode mode, float version) => new RoomOptions
		{
			MaxPlayers = 10, IsOpen = true, IsVisible = true,
			CustomRoomProperties = new Hashtable { { "stage", stage }, { "mode", mode }, { "version", version }, { "isTest", false } },
			CustomRoomPropertiesForLobby = new[] { "stage", "mode", "version", "isTest" },
		};
	}
}
