/*
 * Coordinates stage scene setup over Photon. The master calls InitByMC: in BattleRoyal it picks a
 * random Faction.A spawn root as the shared spawn center, sends it to all clients and respawns the
 * loot containers with freshly distributed contents; Tutorial only marks itself synced; other
 * modes broadcast a plain sync. Clients raise isSynced when the matching RPC arrives, and the
 * master repeats it for players who join later. It also swaps the scene camera in and out and
 * picks random spawn points near the center.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Sirenix.OdinInspector;
using System.Linq;

public class SceneBase : MonoBehaviour 
{
	public static SceneBase ins;
	public Dictionary<Faction, Transform[]> spawnRoots;
	[SerializeField] Transform spawnCenter;
	[SerializeField] SaftyZone saftyZone;
	[SerializeField] Transform screen;
	[SerializeField] Transform sceneActorsRoot;
	[SerializeField] Camera sceneCam;
	[SerializeField] float spawnCenterOffsetX;
	[SerializeField] float spawnCenterOffsetY;
	public List<Actor> sceneActors;
	public Stage.Sound sound_bgm;
	public Stage.Sound sound_ambient;
	public bool isSynced;
	Vector3 spawnCenterPos;
	[HideInInspector] public PhotonView pView;
	Camera prevCam;

	void Awake() {
		ins = this;
		pView = GetComponent<PhotonView>();
	}

	//1번 클라이언트만 인스턴스가 존재하는 상태에서..
	public void InitByMC() {
		switch (Stage.ins.mode) {
			case Stage.Mode.BattleRoyal: {
				Transform[] defenderRoots = Stage.ins.spawnRoots[Faction.A];
				// This local hides the field of the same name; the field is filled by
				// Rpc_syncSpawnCenterPos, which PhotonTargets.All also runs on the master.
				Vector3 spawnCenterPos = defenderRoots[Random.Range(0, defenderRoots.Length)].position;
				pView.RPC("Rpc_syncSpawnCenterPos",  PhotonTargets.All, spawnCenterPos);

				//sceneActorsInstaller
				Container[] containers = FindObjectsOfType<Container>();
				for (int i = 0; i < containers.Length; i++) {
					// Existing networked containers go first, so the ones instantiated below don't
					// double up.
					PhotonNetwork.Destroy(containers[i].pView);
				}
				// Fills the scene's containers with items first, so the serialized thingSs below
				// carry the new loot.
				SceneReseter.ins.ImplantThingsToContainers();
				for (int i = 0; i < sceneActors.Count; i++) {
					if (sceneActors[i] is Container) {
						Container c = (Container)sceneActors[i];
						// Scene objects belong to the room rather than to the master, and each
						// container's items travel as JSON in the instantiation data.
						PhotonNetwork.InstantiateSceneObject(c.path, c.transform.position, c.transform.rotation, 0, new object[] {JsonConvert.SerializeObject(c.thingSs)}).GetComponent<Actor>();
					}
				}
				break;
			}
			case Stage.Mode.Tutorial: {
				isSynced = true;
				break;
			}
			default:
				pView.RPC("Rpc_syncScene", PhotonTargets.All);
				break;
		}
	}

	protected virtual void OnPhotonPlayerConnected(PhotonPlayer _pPlayer) {
		if (!PhotonNetwork.isMasterClient) {
			return;
		}
		switch (Stage.ins.mode) {
			case Stage.Mode.BattleRoyal:
				// A late joiner gets the center only once the master has received it itself, and
				// the master's own entry is skipped.
				if (isSynced && !_pPlayer.IsMasterClient) {
					pView.RPC("Rpc_syncSpawnCenterPos", _pPlayer, spawnCenterPos);
				}
				break;
			default:
				// Every other mode, Tutorial included, just tells the newcomer the scene is ready.
				pView.RPC("Rpc_syncScene", _pPlayer);
				break;
		}
	}

	public void ToggleSceneCamOn(Camera _camToTurnOff) {
		sceneCam.gameObject.SetActive(true);
		// The current player camera is always hidden; _camToTurnOff is an extra camera and may be
		// null.
		UiControl.ins.curCam.cam.gameObject.SetActive(false);
		if (_camToTurnOff) {
			_camToTurnOff.gameObject.SetActive(false);
		}
	}

	public void ToggleSceneCamOff(Camera _camToTurnOn) {
		sceneCam.gameObject.SetActive(false);
		if (_camToTurnOn) {
			_camToTurnOn.gameObject.SetActive(true);
		}
	}

	[PunRPC] void Rpc_syncScene() {
		isSynced = true;
	}

	[PunRPC] void Rpc_syncSpawnCenterPos(Vector3 _spawnCenterPos) {
		spawnCenterPos = _spawnCenterPos;
		// Screen and safety zone move to the shared center before isSynced is raised.
		screen.position = spawnCenterPos;
		saftyZone.tr.position = spawnCenterPos;
		ToggleScreen(true);
		isSynced = true;
	}

	public void OnLocalCtrlSpawned(Controllable _lCtrl) {
		// Copies the scene camera's AmplifyColorEffect settings onto the one inside a human pawn's
		// first-person body, so both views are graded alike.
		AmplifyColorEffect ace = sceneCam.GetComponentInChildren<AmplifyColorEffect>();
		if (_lCtrl is PawnHuman) {
			PawnHuman ph = (PawnHuman)_lCtrl;
			AmplifyColorEffect ace_ = ph.fpsBody.GetComponentInChildren<AmplifyColorEffect>();
			if (ace_ != null) {
				ace_.BlendAmount = ace.BlendAmount;
				ace_.LutTexture = ace.LutTexture;
				ace_.Exposure = ace.Exposure;
			}
		}
	}

	public void ToggleScreen(bool _isOn) {
		screen.gameObject.SetActive(_isOn);
	}

	public Vector3 GetSpawnRandomPos() {
		UnityEngine.AI.NavMeshHit hit;	
		// Takes a point up to 10 units from the spawn center on X and Z and snaps it to the
		// nearest NavMesh point within 500 units.
		UnityEngine.AI.NavMesh.SamplePosition(spawnCenterPos + new Vector3(Random.Range(-10f, 10f), 0, Random.Range(-10f, 10f)), out hit, 500f, UnityEngine.AI.NavMesh.AllAreas);
		return hit.position;
	}

	[Button]
	void SetSceneActors() {
		// Editor button: rebuilds sceneActors from every Actor under sceneActorsRoot.
		sceneActors.Clear();
		Actor[] actors = sceneActorsRoot.GetComponentsInChildren<Actor>();
		for (int i = 0; i < actors.Length; i++) {
			sceneActors.Add(actors[i]);
		}
	}
}
