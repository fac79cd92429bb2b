using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	// J26 and J27 in the village stage's yard (host/StageHazards.cs). The pawn is set down beside each thing, as if it had
	// walked there; bots are let in for the jeep's gun to shoot at.
	public class HazardTests
	{
		static PawnHuman Local => (PawnHuman)GameManager.ins.localCtrl;

		static Play Enter(bool bots = true)
		{
			var play = new Play();
			Resources.Load<Stage>("Stages/" + StageHazards.Stage).isSpawnBots = bots;
			play.Run("wait 3", "click btn_quickPlay", "click Village", "wait 12");
			return play;
		}

		static void Put(Vector3 at, float yaw = 180f)
		{
			Local.tr.position = at;
			Local.tr.rotation = Quaternion.Euler(0f, yaw, 0f);
			Local.rg.velocity = Vector3.zero;
		}

		static float Stat(StatType t) => Local.s.statSs.Find(x => x.t == t).c;

		// beside the jeep's door, facing it: the interact button shows; a tap boards it
		static RideCar Board(Play play)
		{
			var jeep = play.Find<RideCar>("jeep");
			Put(jeep.tr.position - jeep.tr.right * 2.5f, jeep.tr.eulerAngles.y + 90f);
			play.Run("wait 0.5");
			Assert.True(UiControl.ins.r.btn_interact.activeSelf);
			play.Run("click btn_interact", "wait 1");
			return jeep;
		}

		// J26: the pawn boards the jeep and the controls pass to it; it drives up to its top speed and stops; its machine gun's
		// shots hurt an enemy (credited to the rider); getting out gives the pawn back its controls beside the jeep
		[Fact]
		public void BoardDriveFireAndGetOut()
		{
			using (var play = Enter())
			{
				for (int i = 0; i < 20 && !GameManager.ins.GetCtrls().Any(c => c.faction != Local.faction); i++) play.Run("wait 1");
				RideCar jeep = Board(play);
				Assert.False(Local.gameObject.activeSelf);
				Assert.Same(Local, jeep.rider);
				Assert.Same(UiControl.ins, jeep.control);
				Assert.IsType<CamFlightTps>(UiControl.ins.curCam);
				Assert.True(jeep.hud.gameObject.activeSelf);

				Vector3 from = jeep.tr.position;
				play.Run("key W 1.5");
				Assert.InRange(Vector3.Distance(from, jeep.tr.position), 20f, 30f);
				Assert.Equal(jeep.maxSpeed, jeep.rg.velocity.magnitude, 2);
				play.Run("key S 0.4");
				Assert.Equal(0f, jeep.rg.velocity.magnitude, 2);

				var enemy = (PawnHuman)GameManager.ins.GetCtrls().First(c => c.faction != Local.faction);
				enemy.ai.enabled = false;
				enemy.ai.StopAllCoroutines();
				enemy.tr.position = jeep.tr.position + jeep.tr.forward * 15f;
				enemy.rg.velocity = Vector3.zero;
				play.Run("wait 0.3");
				float hp = enemy.hp.c;
				play.Run("click tg_rideGun", "wait 0.5", "click tg_rideGun", "wait 0.2");
				Assert.True(enemy.hp.c < hp);
				Assert.True(Local.scoreByDmg > 0f);

				play.Run("click btn_getOut", "wait 0.5");
				Assert.True(Local.gameObject.activeSelf);
				Assert.Null(jeep.rider);
				Assert.False(jeep.hud.gameObject.activeSelf);
				Assert.IsType<CamHumanFps>(UiControl.ins.curCam);
				Vector3 at = Local.tr.position, parked = jeep.tr.position;
				Assert.True(Vector3.Distance(at, jeep.tr.position) < 2.5f);
				play.Run("key W 1");
				Assert.True(Vector3.Distance(at, Local.tr.position) > 2f);
				Assert.Equal(parked, jeep.tr.position);
			}
		}

		// J26 rules: the machine gun heats with each volley and locks when over its heat capacity until it has cooled a while
		// (also after boarding a second time, when the weapons are made ready again); the cannon fires when its button is let
		// go, spends its magazine and reloads it after its reload time
		[Fact]
		public void GunOverheatsCannonReloads()
		{
			using (var play = Enter(false))
			{
				RideCar jeep = Board(play);
				play.Run("click btn_getOut", "wait 0.5");
				Board(play);
				var gun = (WeaponVehicle)jeep.btnThings[0];
				var cannon = (WeaponVehicle)jeep.btnThings[1];
				Image heat = CrossHair.ins.img_heatL;

				play.Run("click tg_rideGun", "wait 2");
				Assert.True(heat.fillAmount > 0.95f);
				Assert.Null(jeep.ToggleBtnSlotItem(0, true));           // locked: a press does nothing
				play.Run("click tg_rideGun", "wait 2");
				Assert.Same(gun, jeep.ToggleBtnSlotItem(0, false));      // cooled a while: it fires again

				ActorData mag = cannon.s.datas.Find(d => d.type == ActorData.Type.AmmoInMag);
				Assert.Equal(2f, mag.v);
				play.Run("click tg_rideCannon");
				Assert.Equal(2f, mag.v);                                  // pressed: nothing yet
				play.Run("click tg_rideCannon", "click tg_rideCannon", "click tg_rideCannon");
				Assert.Equal(0f, mag.v);
				play.Run("click tg_rideCannon", "click tg_rideCannon", "wait 2.5");
				Assert.Equal(0f, mag.v);                                  // empty and reloading
				play.Run("wait 1");
				Assert.Equal(2f, mag.v);
			}
		}

		// J26: pressed, let go and pressed again within one interval, the machine gun (set here to half a second between volleys,
		// shooting straight) fires at its own rate, not twice it
		[Fact]
		public void GunPressedAgainFiresAtItsOwnRate()
		{
			using (var play = Enter(false))
			{
				var gun = (WeaponVehicle)Board(play).btnThings[0];
				(StatStatic.Get(gun.s.statSs, StatType.AtkInterval).c, StatStatic.Get(gun.s.statSs, StatType.AccuracyFactor).c) = (0.5f, 0f);
				System.Func<int> flying = () => Object.FindObjectsOfType<Shot>().Count(s => s.enabled && s.name.StartsWith("shot_ride_bullet"));
				play.Run("click tg_rideGun", "wait 0.8", "click tg_rideGun");
				int once = flying();
				play.Run("wait 3.5", "click tg_rideGun", "click tg_rideGun", "click tg_rideGun", "wait 0.8", "click tg_rideGun");
				Assert.Equal(once + 2, flying());   // one volley (two barrels) more, of the second press
			}
		}

		// J27 platforms: the turntable turns the pawn on it at its own speed, keeps it there and has it land back from a jump; the
		// 2D lift carries it up from the ground and drops back (its spline run backwards); the jump pad throws a pawn landing on it
		// up and on; the cushion throws a falling pawn back up; the dash pad puts it into the dash
		[Fact]
		public void PlatformsMoveAndThrowThePawn()
		{
			using (var play = Enter(false))
			{
				Put(StageHazards.turntableAt + new Vector3(0f, 0f, 3f));
				play.Run("key W 0.8", "wait 0.5");
				float yaw = Local.tr.eulerAngles.y;
				play.Run("wait 1");
				Assert.Equal(30f, Mathf.Abs(((Local.tr.eulerAngles.y - yaw) % 360f + 540f) % 360f - 180f), 0);
				Assert.True(Vector3.Distance(Local.tr.position, StageHazards.turntableAt) < 2f);
				play.Run("key Space", "wait 2");
				Assert.InRange(Local.tr.position.y, 0f, 0.5f);

				Transform lift = GameObject.Find("lift2D").transform;
				play.Run("wait " + (8f - GameManager.ins.photonT % 8f + 0.2f));
				Assert.InRange(lift.position.y, StageHazards.liftAt.y, StageHazards.liftAt.y + 0.3f);
				Put(lift.position + Vector3.up * 0.2f);
				play.Run("wait 6");
				Assert.InRange(Local.tr.position.y, 3f, StageHazards.LiftTop + 0.5f);
				play.Run("wait 3");
				Assert.True(lift.position.y < 2f);

				Put(StageHazards.jumpPadAt + Vector3.up * 2f);
				play.Run("wait 1.2");
				Assert.True(Local.tr.position.y > 4f);
				Assert.True(Local.tr.position.z < StageHazards.jumpPadAt.z - 3f);
				play.Run("wait 4");

				Put(StageHazards.cushionAt + Vector3.up * 5f);
				play.Run("wait 1.1");
				Assert.True(Local.rg.velocity.y > 0f);
				Assert.True(Local.anim.GetCurrentAnimatorStateInfo(0).IsName("FallingLoop"));
				play.Run("wait 3");

				Put(StageHazards.dashPadAt + new Vector3(0f, 0f, 3f));
				play.Run("key W 0.8");
				Assert.True(Local.anim.GetCurrentAnimatorStateInfo(0).IsName("Dash"));
			}
		}

		// J27 traps and zones: spikes and the pendulum's blade hurt and throw back, the mine blasts (also a pawn holding a gun,
		// which does not guard it); the team's healing zone raises hp regeneration while inside; the trigger opens the gate; the
		// acid pit kills
		[Fact]
		public void TrapsHurtZonesBuffTriggerAndKill()
		{
			using (var play = Enter(false))
			{
				float hp = Local.hp.c;
				Put(StageHazards.spikesAt + new Vector3(0f, 0f, 2f));
				play.Run("key W 1", "wait 0.5");
				Assert.InRange(hp - Local.hp.c, 11f, 17f);
				Assert.True(Local.tr.position.z > StageHazards.spikesAt.z + 1f);

				hp = Local.hp.c;
				Put(StageHazards.pendulumAt + Vector3.down * StageHazards.pendulumAt.y);
				play.Run("wait 3.5");
				Assert.InRange(hp - Local.hp.c, 15f, 30f);

				hp = Local.hp.c;
				Put(StageHazards.mineAt + new Vector3(0f, 0f, 2f));
				play.Run("key W 0.8", "wait 0.5");
				Assert.InRange(hp - Local.hp.c, 15f, 45f);

				Vector3 heal = Local.faction == Faction.A ? StageHazards.healAAt : StageHazards.healRAt, other = Local.faction == Faction.A ? StageHazards.healRAt : StageHazards.healAAt;
				Put(other);
				play.Run("wait 0.3");
				Assert.Equal(1f, Stat(StatType.HpRegen));
				Put(heal);
				play.Run("wait 0.3");
				Assert.Equal(10f, Stat(StatType.HpRegen));
				Put(heal + new Vector3(0f, 0f, 6f));
				play.Run("wait 0.3");
				Assert.Equal(1f, Stat(StatType.HpRegen));
				Assert.Empty(Local.buffs);

				GameObject gate = GameObject.Find("gate");
				Put(StageHazards.gateTriggerAt + new Vector3(0f, 0f, 3f));
				play.Run("key W 1");
				Assert.False(gate.activeSelf);

				Put(StageHazards.acidAt + new Vector3(0f, 0f, 6f));
				play.Run("key W 2", "wait 0.5");
				Assert.Equal(Controllable.State.Dead, Local.state);
				Assert.Equal(1, Local.deaths);
			}
		}

		// J27 water: the pawn wading in splashes; jumping there it swims, and keeps its controls to swim out over the side; the
		// crate dropped in floats under the surface
		[Fact]
		public void WaterSplashesSwimsAndFloats()
		{
			using (var play = Enter(false))
			{
				Put(StageHazards.poolAt + new Vector3(0f, 0f, 7f));
				play.Run("key W 1");
				Assert.Single(Object.FindObjectsOfType<ParticleSystem>(), p => p.name == "splash(Clone)");
				play.Run("key W 1.5", "key Space", "wait 1.5");
				Assert.Equal(Controllable.State.Swim, Local.state);
				Assert.True(UiControl.ins.enabled);
				Assert.False(UiControl.ins.r.pn_ctrl.activeSelf);
				float z = Local.tr.position.z;
				play.Run("key W 2");
				Assert.True(Local.tr.position.z < z - 0.5f);
				play.Run("key D 10");
				Assert.Equal(Controllable.State.Idle, Local.state);

				Transform crate = GameObject.Find("crate").transform;
				Assert.InRange(crate.position.y, 0.8f, StageHazards.PoolSurface);
				Assert.Empty(StandIn.errors);
			}
		}

		// J27 water with J17: a switch of the item in hand cut short by a jump into the water leaves the next switch free once out
		[Fact]
		public void ASwitchCutShortByTheWaterLeavesTheNextOneFree()
		{
			using (var play = Enter(false))
			{
				Put(StageHazards.poolAt + new Vector3(0f, 0f, 7f));
				play.Run("key W 2.5", "click btn_shortCut1", "key Space", "wait 1.5");
				Assert.Equal(Controllable.State.Swim, Local.state);
				play.Run("key D 10", "click btn_shortCut1", "wait 1.5");
				Assert.Equal((Controllable.State.Idle, "pistol_p9"), (Local.state, Local.btnThings[0].s.path));
			}
		}
	}
}
