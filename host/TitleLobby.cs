using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Host.Kit;

namespace Host
{
	// J12, the lobby ride showroom: LobbyManager lives in the title scene (nothing in the scripts loads a lobby
	// stage: SceneControl.lobbyStagePath and Stage.Mode.Lobby are never read). The ride shop's pawn lists the
	// rides by path; the camera orbits the shown ride. The portals open the title's stage list (one stage is
	// entered at once), so they are built only where the title has one (TitleManagerSimple's UiStageSelect, whose choice enters the stage).
	static class TitleLobby
	{
		public static void Build(TitleUi ui)
		{
			var go = new GameObject("LobbyManager", typeof(RectTransform));
			go.transform.SetParent(ui.canvas, false);
			var lobby = go.AddComponent<LobbyManager>();
			var shop = new GameObject("pawn_ridesShop").AddComponent<Pawn>();
			shop.s = TitleScene.NewPawnS("Ride shop", "");
			shop.s.rideSs = Prefabs.ridePaths.Select(p => new RideS { path = p }).ToList();
			lobby.pawn_ridesShop = shop;
			Set(lobby, "camTr", new GameObject("cam_showroom").transform);
			// the floor the rides stand on (offline, the ride's body is not kinematic: RideCar.Start)
			var floor = new GameObject("floor_showroom").AddComponent<BoxCollider>();
			floor.size = new Vector3(20f, 1f, 20f);
			floor.center = new Vector3(0f, -0.5f, 0f);
			Wire(go.transform, "btn_prevRide", lobby, "OnClick_prevRide");
			Wire(go.transform, "btn_nextRide", lobby, "OnClick_nextRide");
			// the screen the shown ride's detail opens in, closed until then
			lobby.uiPlayer = StageTrade.Screen(ui.canvas);
			lobby.uiPlayer.r.root.SetActive(false);
			lobby.uiPlayer.r.closeBtn.SetActive(false);
			StandIn.Wire(lobby.uiPlayer.r.closeBtn.AddComponent<Button>().onClick, lobby.uiPlayer, "ToggleOff", false);
			Wire(go.transform, "btn_showRideDetail", lobby, "OnClick_showRideDetail");
			Wire(go.transform, "btn_thingsShop", lobby, "OnClick_thingsShop");
			Wire(go.transform, "btn_upgradeRide", lobby, "OnClick_upgrade");
			if (ui.canvas.GetComponentInChildren<UiStageSelect>())
			{
				lobby.portal_single = Portal("portal_single", Stages.all.Where(s => s.mode == Stage.Mode.Tutorial));
				lobby.portal_multi = Portal("portal_multi", Stages.all.Where(s => s.mode != Stage.Mode.Tutorial));
				Wire(go.transform, "btn_single", lobby, "OnClick_single");
				Wire(go.transform, "btn_multi", lobby, "OnClcik_multi");
			}
		}

		static Portal Portal(string name, IEnumerable<Stages.Info> stages)
		{
			var portal = new GameObject(name).AddComponent<Portal>();
			portal.stages = stages.Select(s => Resources.Load<Stage>("Stages/" + s.name)).ToList();
			return portal;
		}

		static void Wire(Transform parent, string name, LobbyManager lobby, string method)
		{
			var go = new GameObject(name, typeof(RectTransform), typeof(Button));
			go.transform.SetParent(parent, false);
			StandIn.Wire(go.GetComponent<Button>().onClick, lobby, method);
		}

	}
}
