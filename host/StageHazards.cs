using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using static Host.Kit;

namespace Host
{
	// The village stage's yard south of the spawns, J26 and J27: an armed jeep the
	// pawn boards through its door (a heat-limited machine gun and a cannon with a magazine, the ride's hud with its fire and get
	// out buttons); a turntable, a lift on a 2D spline, a jump pad throwing a pawn that lands on it towards a cushion, and a dash pad; spikes, a pendulum
	// and a mine; each team's healing zone, a gate its trigger opens, a pool with a floating crate and an acid pit (the dead zone).
	// Moving and solid parts carry kinematic rigidbodies and triggers sit on Ignore Raycast, so none is a bot's roaming point
	// or stops a shot; the pool is on the Water layer.
	public static class StageHazards
	{
		public const string Stage = StageWorld.StageName;
		public const BuffType HealBuff = (BuffType)100;
		public static readonly Vector3 jeepAt = new Vector3(-20f, 0f, -15f), turntableAt = new Vector3(-4f, 0.05f, -25f), liftAt = new Vector3(4f, 0.1f, -25f),
			jumpPadAt = new Vector3(10f, 0f, -25f), cushionAt = new Vector3(10f, 0f, -40.5f), dashPadAt = new Vector3(16f, 0f, -25f),
			spikesAt = new Vector3(-10f, 0f, -45f), pendulumAt = new Vector3(0f, 5f, -45f), mineAt = new Vector3(16f, 0f, -45f),
			healAAt = new Vector3(-8f, 0f, -55f), healRAt = new Vector3(-2f, 0f, -55f), gateTriggerAt = new Vector3(8f, 0f, -55f), gateAt = new Vector3(8f, 1.5f, -59f),
			poolAt = new Vector3(6f, 0f, -68f), acidAt = new Vector3(0f, 0f, -82f);
		public const float LiftTop = 4f, PoolSurface = 2.5f;
		const int IgnoreRaycast = 2, WaterLayer = 4;

		internal static void Build(Stages.Info info, Transform canvas)
		{
			if (info.name != Stage) return;
			Transform yard = new GameObject("Hazards").transform;
			UiControl control = canvas.GetComponentInChildren<UiControl>(true);
			Interact(control);
			Jeep(yard, Hud(canvas, control));
			Platforms(yard);
			Traps(yard);
			Zones(yard);
			Pool(yard);
		}

		// the interact button shows when the camera faces an interactable (the jeep's door) and starts its interaction; made here
		// unless the stage already has it
		static void Interact(UiControl control)
		{
			Set(control, "checkInteractable", true);
			if (control.r.btn_interact.GetComponent<Button>()) return;
			control.r.btn_interact.transform.SetParent(control.r.pn_ctrl.transform, false);
			StandIn.Wire(control.r.btn_interact.AddComponent<Button>().onClick, control, "OnClick_interact");
			control.r.btn_interact.SetActive(false);
		}

		// the ride's hud, shown while riding: its readouts, the machine gun (held while on), the cannon (fires when let go) and get out
		static UiRideHud Hud(Transform canvas, UiControl control)
		{
			var hud = Filler.Fill(Ui("UiRideHud", canvas).gameObject.AddComponent<UiRideHud>());
			foreach (var (name, method) in new[] { ("tg_rideGun", "Toggle_btn0_0"), ("tg_rideCannon", "Toggle_btn1_0") })
			{
				var toggle = Ui(name, hud.transform, typeof(Toggle)).GetComponent<Toggle>();
				toggle.isOn = false;
				StandIn.Wire(toggle.onValueChanged, control, method);
			}
			StandIn.Wire(Ui("btn_getOut", hud.transform, typeof(Button)).GetComponent<Button>().onClick, control, "OnClick_getOut");
			hud.gameObject.SetActive(false);
			return hud;
		}

		// the jeep (Rides/jeep) with a door to board it by, its hud and two weapons on its buttons, each with its ammo's shot
		static void Jeep(Transform yard, UiRideHud hud)
		{
			RideCar jeep = UnityEngine.Object.Instantiate(Resources.Load<RideCar>(Prefabs.ridePaths[0]), jeepAt, Quaternion.Euler(0f, 180f, 0f));
			jeep.name = "jeep";
			jeep.transform.SetParent(yard, true);
			jeep.hud = hud;
			Shot bullet = null, shell = null;
			StandIn.BuildPrefabs(() =>
			{
				bullet = Projectile("shot_ride_bullet", null);
				shell = Projectile("shot_ride_shell", Blast("explosion_shell", 4f));
			});
			Set(jeep, "slotItems", new List<SlotItem>
			{
				Weapon(jeep, "ride_mg", Thing.Type.AutomaticRifle, 0, 100f, Ammo("ammo_ride_mg", 100, bullet), new[] { new Vector3(-0.2f, 1.2f, 2.1f), new Vector3(0.2f, 1.2f, 2.1f) }, false,
					R(StatType.Power, 8f), R(StatType.AtkInterval, 0.05f), R(StatType.AccuracyFactor, 1f), R(StatType.ShotSpeed, 300f), R(StatType.HeatCapa, 10f), R(StatType.HeatDelay, 2f)),
				Weapon(jeep, "ride_cannon", Thing.Type.AmorPiercing, 1, 300f, Ammo("ammo_ride_shell", 4, shell), new[] { new Vector3(0f, 1f, 2.2f) }, true,
					R(StatType.Power, 60f), R(StatType.MagCapa, 2f), R(StatType.ReloadTime, 3f), R(StatType.AccuracyFactor, 0.5f), R(StatType.ShotSpeed, 80f)),
			});
			jeep.btnThings = new List<Thing> { null, null };

			var door = Child(jeep.transform, "door", Vector3.zero).gameObject.AddComponent<BoxCollider>();
			door.gameObject.layer = 20;
			door.isTrigger = true;
			door.center = new Vector3(0f, 1f, 0f);
			door.size = new Vector3(2.4f, 2f, 4.4f);
			var board = new Interaction.Board { requiredTime = 0.5f, interctionT = 1f };
			Set(board, "ride", jeep);
			door.gameObject.AddComponent<Interactable>().interactions = new List<Interaction> { board };
		}

		// a vehicle weapon on the jeep: its saved state on its button (the magazine full if it has one), the offense point a guard
		// must match to block it, its ammo and the barrels it fires from
		static WeaponVehicle Weapon(RideCar jeep, string name, Thing.Type type, int btn, float offense, Ammo ammo, Vector3[] barrels, bool magazine, params StatR[] stats)
		{
			var go = new GameObject(name, typeof(AudioSource));
			go.transform.SetParent(jeep.transform, false);
			var w = go.AddComponent<WeaponVehicle>();
			w.type = type;
			w.offensePoint = offense;
			w.ammo = ammo;
			w.statRs = stats.ToList();
			w.s = new SlotItemS { path = name, btn = btn, statSs = new List<StatS>(), datas = new List<ActorData>(), socketeds = new List<string>(), subSiSlot = new List<int>() };
			if (magazine) w.s.datas.Add(new ActorData { type = ActorData.Type.AmmoInMag, v = stats.First(s => s.t == StatType.MagCapa).i });
			Set(w, "fireRoots", barrels.Select((b, i) => Child(go.transform, "barrel" + i, b)).ToArray());
			return w;
		}

		static Ammo Ammo(string name, int packUnit, Shot shot)
		{
			Ammo ammo = null;
			StandIn.BuildPrefabs(() =>
			{
				ammo = new GameObject(name).AddComponent<Ammo>();
				ammo.type = Thing.Type.Ammo;
				ammo.packUnit = packUnit;
				ammo.p_shot = shot;
				ammo.s = new SlotItemS { path = name, q = packUnit, statSs = new List<StatS>(), datas = new List<ActorData>(), socketeds = new List<string>(), subSiSlot = new List<int>() };
			});
			return ammo;
		}

		static Shot Projectile(string name, Explosion blast)
		{
			var shot = new GameObject(name).AddComponent<Shot>();
			Set(shot, "lMask", (LayerMask)(1 | 1 << Prefabs.HitBoxLayer));
			Set(shot, "p_explosion", blast);
			return shot;
		}

		// a blast that hurts each pawn (its capsule, so once) within the radius
		static Explosion Blast(string name, float radius)
		{
			var blast = new GameObject(name).AddComponent<Explosion>();
			Set(blast, "radius", radius);
			Set(blast, "lMask", (LayerMask)(1 << Prefabs.PawnLayer));
			return blast;
		}

		// a turntable a pawn on it turns with (PlatformMoving, its top a step above the ground); a lift on a 2D spline that rises
		// and drops back (inverse time); a jump pad throwing the pawn up and forward onto a cushion that bounces it back up; a
		// pad that puts the pawn into the dash animation
		static void Platforms(Transform yard)
		{
			Quaternion flat = Quaternion.Euler(-90f, 0f, 0f);
			Transform turntable = Solid(yard, "turntable", turntableAt, new Vector3(4f, 4f, 0.1f));
			turntable.rotation = flat;
			var moving = turntable.gameObject.AddComponent<PlatformMoving>();
			Set(moving, "tr", turntable);
			Set(moving, "rg", turntable.GetComponent<Rigidbody>());
			Set(moving, "angSpeed", 30f);
			Set(moving, "moveInterval", 0f);

			Transform lift = Solid(yard, "lift2D", liftAt, new Vector3(3f, 0.2f, 3f));
			lift.gameObject.AddComponent<Rigidbody2D>();
			var spline = new GameObject("liftSpline").AddComponent<Dreamteck.Splines.SplineComputer>();
			spline.transform.SetParent(yard, false);
			spline.SetPoints(new[] { new Dreamteck.Splines.SplinePoint(liftAt + Vector3.up * LiftTop), new Dreamteck.Splines.SplinePoint(liftAt) });
			lift.gameObject.AddComponent<Dreamteck.Splines.SplineUser>().spline = spline;
			var lift2D = lift.gameObject.AddComponent<Platform2D>();
			Set(lift2D, "interval", 8f);
			Set(lift2D, "isInverse", true);

			Transform pad = Volume(yard, "jumpPad", jumpPadAt, new Vector3(2f, 0.3f, 2f));
			var jump = pad.gameObject.AddComponent<PlatformJump>();
			Transform dir = Child(pad, "jumpDir", Vector3.zero);
			dir.rotation = Quaternion.Euler(-70f, 180f, 0f);
			Set(jump, "jumpDirRoot", dir);
			Set(jump, "jumpVelY", 20f);
			Volume(yard, "cushion", cushionAt, new Vector3(4f, 1.5f, 4f)).gameObject.AddComponent<PlatformCusion>().cusionFactor = 75f;
			var dash = Volume(yard, "dashPad", dashPadAt, new Vector3(2f, 0.3f, 2f)).gameObject.AddComponent<PlatformForceAnim>();
			dash.ani = "Dash";
		}

		// spikes and a pendulum's blade that hurt and throw back a pawn they touch, and a mine that blasts when a pawn steps on it
		static void Traps(Transform yard)
		{
			Transform spikes = Solid(yard, "spikes", spikesAt + Vector3.up * 0.5f, new Vector3(2f, 1f, 0.5f));
			Hurts(spikes, 15f, 8f);

			var pivot = new GameObject("pendulum").transform;
			pivot.SetParent(yard, false);
			pivot.position = pendulumAt;
			var swing = pivot.gameObject.AddComponent<TrapPandulum>();
			swing.curve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)); // eased at both ends of the swing
			Transform blade = Solid(pivot, "blade", pendulumAt + Vector3.down * 4.2f, new Vector3(0.6f, 1.5f, 0.6f));
			Hurts(blade, 25f, 12f);

			Explosion blast = null;
			StandIn.BuildPrefabs(() => blast = Blast("explosion_mine", 3f));
			var mine = Volume(yard, "mine", mineAt, new Vector3(0.8f, 0.2f, 0.8f)).gameObject.AddComponent<TrapMine>();
			mine.explosion = blast;
			mine.dmg = 40f;
		}

		static void Hurts(Transform t, float dmg, float force)
		{
			var trap = t.gameObject.AddComponent<TrapCollision>();
			Set(trap, "lMasks", (LayerMask)(1 << Prefabs.PawnLayer));
			Set(trap, "dmg", dmg);
			Set(trap, "forceAmount", force);
		}

		// each team's healing zone (its tag: hp regeneration ten times while inside), a trigger that opens the gate for either team,
		// and the acid pit
		static void Zones(Transform yard)
		{
			if (!GameInfo.ins.buffs.Exists(b => b.type == HealBuff))
			{
				var heal = new Buff.MultiplyStat { type = HealBuff, name = new JLang.Data("Healing zone", "회복 구역"), statType = StatType.HpRegen, val = 10f, color = new Color(0.2f, 1f, 0.4f, 0.5f) };
				GameInfo.ins.buffs.Add(heal);
			}
			foreach (var (faction, at) in new[] { ("A", healAAt), ("R", healRAt) })
			{
				Transform zone = Volume(yard, "zone_heal" + faction, at, new Vector3(4f, 2f, 4f));
				zone.tag = faction;
				var buff = zone.gameObject.AddComponent<ZoneBuff>();
				Set(buff, "buffType", HealBuff);
				Set(buff, "lv", 1);
			}

			Transform gate = Solid(yard, "gate", gateAt, new Vector3(4f, 3f, 0.5f));
			Transform trigger = Volume(yard, "gateTrigger", gateTriggerAt, new Vector3(3f, 2f, 3f));
			foreach (string faction in new[] { "A", "R" })
			{
				var t = trigger.gameObject.AddComponent<Trigger>();
				t.checkingTag = faction;
				t.eOnTriggerEnter = new UnityEngine.Events.UnityEvent();
				StandIn.Wire(t.eOnTriggerEnter, gate.gameObject, "SetActive", false);
			}

			Volume(yard, "acidPit", acidAt, new Vector3(8f, 1f, 8f)).gameObject.AddComponent<ZoneDead>();
		}

		// a pool (its surface above the ground) that splashes and lets the pawn swim, with a crate dropped in to float
		static void Pool(Transform yard)
		{
			Transform pool = Volume(yard, "pool", poolAt, new Vector3(10f, PoolSurface, 10f));
			pool.gameObject.layer = WaterLayer;
			var water = pool.gameObject.AddComponent<Water>();
			water.lMask = (1 << Prefabs.PawnLayer) | 1;
			water.surfacePosY = PoolSurface;
			water.fogColor = new Color(0.1f, 0.3f, 0.4f, 1f);
			Transform splash = null;
			StandIn.BuildPrefabs(() => splash = new GameObject("splash", typeof(ParticleSystem)).transform);
			water.splashes = new[] { splash };

			var crate = new GameObject("crate", typeof(Rigidbody)).transform;
			crate.SetParent(yard, false);
			crate.position = poolAt + Vector3.up * (PoolSurface + 2f);
			crate.gameObject.AddComponent<BoxCollider>().size = Vector3.one * 0.8f;
			crate.gameObject.AddComponent<WaterFloatingObj>();
		}

		// a solid part the pawn stands on or runs into: a box with a kinematic rigidbody (moved by its script, not a roaming point)
		static Transform Solid(Transform parent, string name, Vector3 at, Vector3 size)
		{
			var go = new GameObject(name, typeof(Rigidbody));
			go.transform.SetParent(parent, false);
			go.transform.position = at;
			go.GetComponent<Rigidbody>().isKinematic = true;
			go.GetComponent<Rigidbody>().useGravity = false;
			go.AddComponent<BoxCollider>().size = size;
			return go.transform;
		}

		// a trigger volume standing on the ground at the point
		static Transform Volume(Transform parent, string name, Vector3 at, Vector3 size)
		{
			var go = new GameObject(name) { layer = IgnoreRaycast };
			go.transform.SetParent(parent, false);
			go.transform.position = at;
			var box = go.AddComponent<BoxCollider>();
			box.isTrigger = true;
			box.size = size;
			box.center = new Vector3(0f, size.y * 0.5f, 0f);
			return go.transform;
		}

		static StatR R(StatType t, float i) => new StatR { t = t, i = i };

	}
}
