/*
 * Drives a human pawn as an AI on the client that owns its PhotonView. A wander loop picks random
 * navmesh destinations and passes path corners to a mover. A search loop asks the detector for a
 * target each second and starts an engage loop once one is set. The movers only write moveInput
 * and lookInput, and Update hands these to the pawn. Target and targetCtrl are shared: callbacks
 * set them, and they are cleared on the target's death or loss.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using static JLang;

public class PawnHumanAi : Ai {
	PawnHuman human;
	Transform tr;

	[SerializeField] bool isDebugMode;
	[SerializeField] Actor target;
	Controllable targetCtrl;
	public Detector detector;

	Vector3 wanderCenter;
	float wanderRadius;
	State lastState;
	Container targetContainer;

	Vector2 moveInput;
	Vector2 lookInput;

	float moveSpeed;
	float moveSpeedL;
	/// <summary>
	/// Seconds gathered since the last input push in Update.
	/// </summary>
	float t;
	/// <summary>
	/// Cleared to stop a running IEnum_moveTo at its next check; each run sets it again.
	/// </summary>
	bool isMoveToOn;
	bool isLookAtTarget;

	List<Container> containersToBeSearched;

	WeaponHuman equip;

	Vector3 waitingPos;

	PhotonView pView;
	Rigidbody rg;

	void Awake() {
		tr = transform;
		human = GetComponent<PawnHuman>();
		pView = GetComponent<PhotonView>();
		rg = GetComponent<Rigidbody>();
	}

	void Start() {
		OnSpawned();
	}

	public override void OnSpawned() {
		enabled = true;

		target = null;
		targetCtrl = null;


		// Stopping everything first keeps a respawn from running two copies of each loop, and
		// co_engage goes with its coroutine.
		StopAllCoroutines();
		co_engage = null;
		// Started by name so StopCoroutine with the same string can stop them later.
		StartCoroutine("IEnum_fsm");
		StartCoroutine("IEnum_findTarget");


		human.headScreen.gameObject.SetActive(false);
	}


	void Update() {
		if (!pView.isMine) return;

		t += Time.deltaTime;
		// Input is pushed at most once per 0.07 s with that same step; at 60 fps, t reaches 0.083
		// on the fifth frame.
		if (t < 0.07f) return;
		t = 0;

		
		human.ApplyInput(moveInput, lookInput, 0.07f);
	}

	IEnumerator IEnum_fsm() {
		var nPath = new NavMeshPath();

		var nt_ = Stage.ins.navTri;

		while (true) {
			if (pView.isMine) {

				// A random nav triangulation vertex, jittered up to 3 units in any direction,
				// becomes the destination.
				var pos_ = nt_.vertices[Random.Range(0, nt_.vertices.Length)] + Random.insideUnitSphere * 3f;

				// Area mask 1 allows only the first navmesh area; with no path the loop retries
				// after a second.
				var isConnected = NavMesh.CalculatePath(tr.position, pos_, 1, nPath);

				if (!isConnected) yield return new WaitForSeconds(1);
				else {
					// The previous move is stopped first, and the next pick comes 5–6 s later
					// whether or not the pawn arrived.
					StopCoroutine("IEnum_moveTo");
					StartCoroutine("IEnum_moveTo", nPath.corners);
					yield return new WaitForSeconds(Random.Range(5f, 6f));
				}
			}
			
			else {
				yield return new WaitForSeconds(1);
			}
		}
		
	}
	IEnumerator IEnum_findTarget() {
		while (true) {
			if (pView.isMine) {
				if (target) {
					isLookAtTarget = true;
					// Engage starts once for a target and runs only while targetCtrl is set, so a
					// target without a Controllable gets no shots.
					if (co_engage == null) co_engage = StartCoroutine("IEnum_engage");
				}
				else {
					StopCoroutine("IEnum_engage");
					co_engage = null;
					detector.TryFindTarget();
				}
				yield return new WaitForSeconds(1);
			}
			else yield return new WaitForSeconds(1);
		}
	}
	
	Coroutine co_engage;
	/// <summary>
	/// Runs while a Controllable is held: it clears the target at zero hp, holds fire when blocked,
	/// and otherwise fires slot 0 in bursts.
	/// </summary>
	IEnumerator IEnum_engage() {
		while (targetCtrl) {
			if (targetCtrl.hp.c <= 0) {
				target = null;
				targetCtrl = null;
				human.ToggleBtnSlotItem(0, false);
				break;
			}
			if (target) {
				var origin_ = tr.position + human.centerOffset;
				var end_ = target.tr.position + target.centerOffset;

				RaycastHit hit_;
				// Mask 1 tests only the Default layer; a hit between the two centers releases fire
				// and rechecks after 0.5 s.
				if (Physics.Linecast(origin_, end_, out hit_, 1)) {
					human.ToggleBtnSlotItem(0, false, target);
					yield return new WaitForSeconds(0.5f);
				}
				else if(human.btnThings[0] is WeaponHuman) {
					var wh_ = (WeaponHuman)human.btnThings[0];
					// An empty magazine refills to five packs, e.g. packUnit 30 gives 150, after a
					// 2 s pause.
					if (wh_.ammoS.q <= 0) {
                        wh_.ammoS.q = wh_.ammo.packUnit * 5;
						yield return new WaitForSeconds(2);
					}
					

					// Each cycle holds fire 2 s and releases for 3 s.
					human.ToggleBtnSlotItem(0, true, target);
					yield return new WaitForSeconds(2);


					human.ToggleBtnSlotItem(0, false, target);
					yield return new WaitForSeconds(3);
				}

				else yield return new WaitForSeconds(1);
			}
			else yield return new WaitForSeconds(1);
		}
		// Lets IEnum_findTarget start a new engage for the next target.
		co_engage = null;
	}

	/// <summary>
	/// Follows corners from index 1, skipping the start point, and recomputes inputs every 0.05 s
	/// until within 0.2 units of each corner.
	/// </summary>
	IEnumerator IEnum_moveTo(Vector3[] _poss) {
		var delT = 0.05f;

		isMoveToOn = true;

		for(int i = 1; i < _poss.Length; i++) {
			while (isMoveToOn) {
				var pos_ = _poss[i];
				var diff_ = pos_ - tr.position;
				
				var dist_ = diff_.magnitude;
				if (target == null || !isLookAtTarget) {
					var dir_ = tr.InverseTransformDirection(diff_.normalized);
					// Walks forward, slowing inside 1 unit, and turns by 5 times the corner's
					// local x direction.
					moveInput = new Vector2(0, Mathf.Min(dist_, 1));
					lookInput = new Vector2(dir_.x * 5f, 0);
				}
				else {
					var dir_ = tr.InverseTransformDirection(diff_.normalized);
					// With a target it strafes toward the corner while turning toward the target,
					// whose local offset is capped at 3.
					var tarPos = Vector3.ClampMagnitude(tr.InverseTransformPoint(target.tr.position), 3f);
					moveInput = new Vector2(dir_.x, dir_.z);
					lookInput = new Vector2(tarPos.x, 0);
				}

				if (dist_ < 0.2f) break;
				yield return new WaitForSeconds(delT);
			}


			if (!isMoveToOn) break;
			else yield return new WaitForSeconds(delT);
		}
		// Zeroed on finish or cancel so the pawn stops.
		moveInput = Vector2.zero;
		lookInput = Vector2.zero;
	}

	/// <summary>
	/// Equips the best weapon on all clients when slot 0 is empty or holds another path, then
	/// enables detector updates.
	/// </summary>
	Thing TryEquipBetterItems() {
		var bWeapon = GetBestWeapon();

		if(human.btnThings[0] != null) {
			if(human.btnThings[0].s.path != bWeapon.path) {
				human.pView.RPC("Rpc_unequip", PhotonTargets.All);
				human.pView.RPC("Rpc_equip", PhotonTargets.All, bWeapon.path, -1, bWeapon.l, bWeapon.skinS.na, bWeapon.skinS.gr);
                detector.ToggleUpdate(true);
			}
		}
		else {
			human.pView.RPC("Rpc_equip", PhotonTargets.All, bWeapon.path, -1, bWeapon.l, bWeapon.skinS.na, bWeapon.skinS.gr);
            detector.ToggleUpdate(true);
        }

        return human.btnThings[0];
	}


	/// <summary>
	/// Waiting and Finish record the spot and pick a 0.4–0.8 speed; other states wander at 1; both
	/// cancel the current move.
	/// </summary>
	public override void OnGameStateChanged(GameManager.State _state) {
		switch (_state) {
			case GameManager.State.Waiting:
			case GameManager.State.Finish:
				waitingPos = tr.position;
				moveSpeed = Random.Range(0.4f, 0.8f);
				isMoveToOn = false;
				state = State.Waiting;
				break;
			
			default:
				moveSpeed = 1;
				isMoveToOn = false;
				state = State.Wander;
				break;
		}
	}

	public override SlotItemS GetWeakerWeapon(WeaponBase _weapon) {
		return human.s.thingSs.Find(x => { return x.p is WeaponBase && x.p.canDragUSI && x.p.priority < _weapon.priority; });
	}

	/// <summary>
	/// Keeps human weapons with no magazine-capacity stat, or a positive one plus the matching ammo
	/// in inventory, sorted by priority descending.
	/// </summary>
	public override SlotItemS GetBestWeapon() {
		var ss = human.s.thingSs.FindAll(x => { return x.p is WeaponHuman; });

		ss = ss.FindAll(x => {
			return
				StatStatic.Get(x.statSs, StatType.MagCapa) == null ||
				StatStatic.Get(x.statSs, StatType.MagCapa).c > 0 &&
				human.s.thingSs.Exists(y => 
					y.p == ((WeaponHuman)x.p).ammo
				);
		});


		ss = ss.OrderByDescending(x => { return x.p.priority; }).ToList();

		// Needs at least one weapon to pass the filter.
		return ss[0];
	}

	/// <summary>
	/// While alive, whoever attacks becomes the target; a dead pawn stops its loops.
	/// </summary>
	public override void OnAttacked(Actor _from) {
		if (human.hp.c > 0) {
			target = _from;
			targetCtrl = _from as Controllable;
		}
		else StopAllCoroutines();
	}

	public override void OnTargetDetected(Actor _target) {
		target = _target;
		if (target is Controllable) {
			targetCtrl = (Controllable)target;
		}
	}

	/// <summary>
	/// RunAway keeps its state; any other state returns to Wander and cancels the move.
	/// </summary>
	public override void OnTargetLost(Actor _target) {

		switch (state) {
			case State.RunAway:
				target = null;
				targetCtrl = null;
				break;
			default:
				target = null;
				targetCtrl = null;
				state = State.Wander;
				isMoveToOn = false;
				break;
		}
	}

	/// <summary>
	/// A scene-owned AI renames itself, uses physics only where now owned, and restarts through
	/// Start.
	/// </summary>
	protected virtual void OnMasterClientSwitched(PhotonPlayer newMasterClient) {
		if (pView.isSceneView) {
			name = pView.isMine ? "AI_master" : "AI_remote";
			rg.isKinematic = !pView.isMine;
			rg.useGravity = pView.isMine;
			Start();
		}
	}
}
