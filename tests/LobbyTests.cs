/*
 * Plays the title's lobby through Play commands and checks the ride showroom, its orbiting camera,
 * the ride detail view and the two portals. The showroom tests read LobbyManager.selectedRide and
 * the cam_showroom transform. The portal tests use the simple title and first enter a name through
 * Named, then check which scene is loaded after the wait.
 */
using UnityEngine;
using Xunit;

namespace Tests
{
	// J12: the lobby ride showroom in the title: next/previous ride, the camera orbit, the portals.
	public class LobbyTests
	{
		[Fact]
		public void NextAndPreviousShowOneRideAtATimeStopAtTheEndsAndReuseTheShownOnes()
		{
			using (var play = new Play())
			{
				play.Run("wait 3");
				var lobby = play.Find<LobbyManager>("LobbyManager");
				Ride jeep = lobby.selectedRide;
				Assert.Equal("Jeep", jeep.fullName.en);
				// At start the showroom shows the jeep, which is also the user's ride.
				Assert.Same(jeep, User.ins.ride);

				play.Run("click btn_nextRide");
				Ride buggy = lobby.selectedRide;
				Assert.Equal("Buggy", buggy.fullName.en);
				Assert.False(jeep.gameObject.activeSelf);
				// A second next keeps the buggy, so the list stops at its last ride.
				play.Run("click btn_nextRide");
				Assert.Same(buggy, lobby.selectedRide);

				// Two presses of previous from the buggy stop at the jeep, the first ride. Next
				// then shows the same buggy instance again.
				play.Run("click btn_prevRide", "click btn_prevRide");
				Assert.Same(jeep, lobby.selectedRide);
				Assert.True(jeep.gameObject.activeSelf);
				Assert.False(buggy.gameObject.activeSelf);
				play.Run("click btn_nextRide");
				Assert.Same(buggy, lobby.selectedRide);
			}
		}

		[Fact]
		public void CameraOrbitsSlowlyFollowsADragAndKeepsItsPitchBetweenLevelAndFiftyDegrees()
		{
			using (var play = new Play())
			{
				// The pointer rests at the screen centre without a press, so only the automatic
				// orbit moves the camera.
				play.Run("wait 3", "mouse 640 360");
				Transform cam = play.Find<Transform>("cam_showroom"), ride = play.Find<LobbyManager>("LobbyManager").selectedRide.tr;
				float before = Yaw(cam, ride);
				play.Run("wait 2");
				// The camera turns 10 degrees in 2 seconds while staying about 18 units from the
				// ride.
				Assert.Equal(10f, Turn(before, Yaw(cam, ride)), 1);
				Assert.Equal(18f, Vector3.Distance(cam.position, ride.position), 3);

				play.Run("mouse 640 360 down");
				before = Yaw(cam, ride);
				play.Run("mouse 740 300");
				// Dragging 100 pixels right turns the camera 100 degrees. The 60 pixels up only
				// raise the pitch to its 50-degree cap: 18 × sin 50° ≈ 13.79 units above the ride.
				Assert.Equal(100f, Turn(before, Yaw(cam, ride)), 1);
				Assert.Equal(18f * (float)System.Math.Sin(50 * System.Math.PI / 180), cam.position.y - ride.position.y, 2);
				// The camera aims at a point one unit below the ride's origin.
				Assert.True(Vector3.Angle(cam.forward, ride.position + Vector3.down - cam.position) < 0.1f);
				play.Run("mouse 740 300 up");
			}
		}

		[Fact]
		public void RideDetailShowsTheShownRideAndCloses()
		{
			using (var play = new Play())
			{
				play.Run("wait 3", "click btn_nextRide");
				Assert.Contains("root/txt_playersName (text): Buggy", play.Run("click btn_showRideDetail"));
				Assert.Equal((UiPlayer.Type.Ride, false), (UiPlayer.ins.type, UiPlayer.ins.canDragUSI));
				Assert.DoesNotContain("UiSlotItemDetail/btn_", play.Run("screen"));
				Assert.Contains("txt_playersName (text): (gone)", play.Run("click closeBtn"));
				Assert.Empty(StandIn.errors);
			}
		}

		// the yaw of the camera around the ride, 0 straight behind it
		static float Yaw(Transform cam, Transform ride)
		{
			// The offset is taken into the ride's own axes. Atan2(-x, -z) is 0 when the camera is
			// at local (0, 0, -18) and 90 when it is at (-18, 0, 0).
			Vector3 d = Quaternion.Inverse(ride.rotation) * (cam.position - ride.position);
			return (float)(System.Math.Atan2(-d.x, -d.z) * 180 / System.Math.PI);
		}

		/// <summary>
		/// Wraps the difference into [-180, 180): going from 170 to -170 gives ((-340 % 360) + 540)
		/// % 360 - 180 = 20.
		/// </summary>
		static float Turn(float from, float to) => ((to - from) % 360f + 540f) % 360f - 180f;

		static Play Named(Play play)
		{
			// Types the name Rookie and accepts the confirm popups that follow, leaving the player
			// on the title with a name.
			play.Run("wait 3", "type if_input Rookie", "click btn_inputOk", "click btn_popupYes", "click btn_popupOk", "wait 2");
			return play;
		}

		[Fact]
		public void SinglePortalOfOneStageOpensNoListAndEntersThatStage()
		{
			using (var play = Named(new Play("--title", "simple")))
			{
				play.Run("click btn_single");
				// A portal with a single stage opens no stage list and loads 4_tuto directly.
				Assert.False(UiStageSelect.ins.isOn);
				play.Run("wait 9");
				Assert.Equal("4_tuto", play.Scene);
			}
		}

		[Fact]
		public void MultiPortalListsItsStagesAndEntersTheChosenOne()
		{
			using (var play = Named(new Play("--title", "simple")))
			{
				play.Run("click btn_multi");
				Assert.True(UiStageSelect.ins.isOn);
				Assert.Equal("Factory", play.Text("li_stage(Clone)/txt_title"));
				// The multi portal lists seven stages, and its row labelled Factory arena loads
				// 1_dm.
				Assert.Equal(7, Object.FindObjectsOfType<UiPortalLi>().Length);
				play.Run("click Factory arena", "wait 9");
				Assert.Equal("1_dm", play.Scene);
			}
		}

		// the title's stage list, shown first, leaves the template row hidden; the portal's rows still show
		[Fact]
		public void MultiPortalListsItsStagesAfterTheTitlesStageList()
		{
			using (var play = Named(new Play("--title", "stages")))
			{
				play.Run("click btn_multi");
				Assert.Equal("Factory", play.Text("li_stage(Clone)/txt_title"));
				Assert.Equal(7, Object.FindObjectsOfType<UiPortalLi>().Length);
			}
		}
	}
}
