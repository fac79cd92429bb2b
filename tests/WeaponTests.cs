using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Tests
{
	// J17 (shortcut bar) and J18 (fire, aim, reload, melee, throw) in the team death match stage. The profile's pawn holds the M4
	// rifle (30 rounds, 120 in reserve), the P9 pistol (12, 48), the combat knife, three frag grenades and a vest.
	public class WeaponTests
	{
		static Play Enter(Play play)
		{
			play.Run("wait 3", "click btn_quickPlay", "click Team death match", "wait 12");
			return play;
		}

		static PawnHuman Local => (PawnHuman)GameManager.ins.localCtrl;
		static WeaponHuman InHand => (WeaponHuman)Local.btnThings[0];
		static bool Marked(int btn) => UiShortCutManager.ins.shortCutBtns[btn].transform.Find("img_selectedMark").gameObject.activeSelf;
		static ActorData Mag(WeaponHuman w) => ActorStatic.Get(w.s.datas, ActorData.Type.AmmoInMag);
		// the pawn's animation type for what it holds (0 bare hands, 1 melee or thrown, 2 gun)
		static int AnimType => (int)typeof(PawnHuman).GetField("type", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Local);
		static Shot[] Flying(string shot) => Object.FindObjectsOfType<Shot>().Where(s => s.enabled && s.name.StartsWith(shot)).ToArray();

		static PawnHuman Bot(Play play)
		{
			while (!GameManager.ins.GetCtrls().Any(c => c.pView.isSceneView)) play.Run("wait 0.5");
			var bot = (PawnHuman)GameManager.ins.GetCtrls().First(c => c.pView.isSceneView);
			bot.ai.StopAllCoroutines();
			bot.ai.enabled = false;
			return bot;
		}

		// J17: the bar shows the four weapons, a gun's rounds in the magazine and in reserve, the grenades left, the one in hand marked;
		// a tap switches to another once the one in hand is put away, moves the mark and shows the new one's first-person model
		[Fact]
		public void ShortcutBarShowsTheItemsWithAmmoAndATapSwitchesTheItemInHand()
		{
			using (var play = Enter(new Play()))
			{
				Assert.Equal(("M4 rifle", "30/120"), (play.Text("btn_shortCut0/txt_name"), play.Text("btn_shortCut0/txt_ammo")));
				Assert.Equal(("P9 pistol", "12/48"), (play.Text("btn_shortCut1/txt_name"), play.Text("btn_shortCut1/txt_ammo")));
				Assert.Equal(("Combat knife", ""), (play.Text("btn_shortCut2/txt_name"), play.Text("btn_shortCut2/txt_ammo")));
				Assert.Equal(("Frag grenade", "3"), (play.Text("btn_shortCut3/txt_name"), play.Text("btn_shortCut3/txt_ammo")));
				Assert.DoesNotContain("Kevlar vest", Enumerable.Range(0, 6).Select(i => play.Text("btn_shortCut" + i + "/txt_name")));
				WeaponHuman rifle = InHand;
				Assert.Equal(("rifle_m4", true, false), (rifle.s.path, Marked(0), Marked(1)));

				play.Run("click btn_shortCut1", "wait 0.5");
				Assert.Same(rifle, InHand);
				play.Run("wait 0.5");
				WeaponHuman pistol = InHand;
				Assert.Equal(("pistol_p9", false, true), (pistol.s.path, Marked(0), Marked(1)));
				Assert.True(pistol.fpsWeapon.gameObject.activeInHierarchy && pistol.fpsWeapon.parent == Local.fpsMeshRoot);
				Assert.False(rifle.fpsWeapon.gameObject.activeInHierarchy);
				Assert.NotNull(play.Find<UnityEngine.UI.Button>("btn_aim"));

				play.Run("wait 0.5", "click btn_shortCut2", "wait 1.5");
				Assert.Equal(("knife_combat", true), (InHand.s.path, Marked(2)));
				Assert.Null(play.Find<UnityEngine.UI.Button>("btn_aim"));
				Assert.Empty(StandIn.errors);
			}
		}

		// J17: taken out while the pawn stands idle (after aiming), the knife is held as a knife, not as the rifle was
		[Fact]
		public void AnItemTakenOutWhileIdleIsHeldAsItsOwnType()
		{
			using (var play = Enter(new Play()))
			{
				play.Run("click btn_aim", "wait 0.5", "click btn_aim", "wait 0.5");
				Assert.Equal((Controllable.State.Idle, 2), (Local.state, AnimType));
				play.Run("click btn_shortCut2", "wait 1.5");
				Assert.Equal(("knife_combat", 1), (InHand.s.path, AnimType));
			}
		}

		// J17: while one item is put away and the next taken out, another tap is ignored
		[Fact]
		public void ATapWhileSwitchingIsIgnored()
		{
			using (var play = Enter(new Play()))
			{
				play.Run("click btn_shortCut1", "wait 0.3", "click btn_shortCut2", "wait 2");
				Assert.Equal(("pistol_p9", false), (InHand.s.path, Marked(2)));
			}
		}

		// J17: an item set into another slot leaves the one it was in, and its defense is counted once
		[Fact]
		public void AnItemSetIntoAnotherSlotLeavesItsOldOneAndCountsItsDefenseOnce()
		{
			using (var play = Enter(new Play()))
			{
				Slot worn = Local.slots.Single(s => s.type == Slot.Type.Amor), other = Local.slots.Single(s => s.type == Slot.Type.ActiveSkill);
				SlotItem vest = worn.si;
				float defense = Local.totalDefense;
				Assert.Same(vest, other.SetSlotItemInThisSlot(Local, vest.s));
				Assert.Equal((null, other, defense), (worn.si, vest.slot, Local.totalDefense));
			}
		}

		// J17: the pawn carries what its profile's capacity holds: its gear counts (a stack by its quantity), and an item too heavy for
		// what is left is refused
		[Fact]
		public void ThePawnTakesItemsUpToItsCapacity()
		{
			using (var play = Enter(new Play()))
			{
				PawnHuman p = Local;
				Assert.Equal(50f, p.massCapa);
				Assert.Equal(p.s.thingSs.Sum(t => StatStatic.Get(t.statSs, StatType.Mass).c * t.q), p.curThingsMass, 3);
				float carried = p.curThingsMass;
				SlotItemS vest = Resources.Load<SlotItem>("armor_vest").s;
				int taken = 0;
				while (p.AddSiS(vest.Duplicate())) taken++;
				Assert.Equal((int)((50f - carried) / 4f), taken);
				Assert.Equal(carried + taken * 4f, p.curThingsMass, 3);
			}
		}

		// J18: held attack fires the rifle, each shot a projectile that leaves the muzzle along the aim and takes one round; the aim
		// button zooms in through the scope and back; the reload button and the R key fill the magazine from the reserve
		[Fact]
		public void RifleFiresFromTheMuzzleAimsThroughItsScopeAndReloadsFromTheReserve()
		{
			using (var play = Enter(new Play()))
			{
				PawnHuman p = Local;
				WeaponHuman rifle = InHand;
				Transform muzzle = rifle.fpsWeapon.Find("muzzle"), cam = p.control.curCam.camTr;
				play.Run("click tg_attack");
				Shot first = Flying("shot_ammo_556").Single();
				Vector3 aim = cam.position + cam.forward * 100f - muzzle.position, at = first.tr.position;
				Assert.InRange(Vector3.Distance(at, muzzle.position), 400f / 30f - 0.5f, 400f / 30f + 0.5f);
				Assert.InRange(Vector3.Angle(at - muzzle.position, aim), 0f, 2f);
				play.Run("wait 0.5", "click tg_attack", "wait 0.2");
				Assert.True(Vector3.Distance(first.tr.position, muzzle.position) > Vector3.Distance(at, muzzle.position) + 100f);
				int fired = Flying("shot_ammo_556").Length;
				Assert.InRange(fired, 4, 8);
				Assert.Equal((30 - fired) + "/120", play.Text("btn_shortCut0/txt_ammo"));

				play.Run("click btn_aim", "wait 1");
				Assert.Equal((Controllable.State.Aim, true), (p.state, CrossHair.ins.cr_scope.gameObject.activeSelf));
				Assert.InRange(p.control.curCam.cam.fieldOfView, 12f, 16f);
				play.Run("click btn_aim", "wait 1");
				Assert.Equal((Controllable.State.Idle, false), (p.state, CrossHair.ins.cr_scope.gameObject.activeSelf));
				Assert.True(p.control.curCam.cam.fieldOfView > 40f);

				play.Run("click btn_reload");
				Assert.Equal(Controllable.State.Reload, p.state);
				play.Run("wait 1.5");
				Assert.Equal("30/" + (120 - fired), play.Text("btn_shortCut0/txt_ammo"));
				Assert.Equal(Controllable.State.Idle, p.state);
				play.Run("click tg_attack", "wait 0.3", "click tg_attack");
				(int left, int reserve) = ((int)Mag(rifle).v, rifle.ammoS.q);
				Assert.True(left < 30);
				play.Run("key R", "wait 1.5");
				Assert.Equal((30f, reserve - (30 - left)), (Mag(rifle).v, rifle.ammoS.q));
				Assert.Empty(StandIn.errors);
			}
		}

		// J18: reload tops up only as much as the reserve holds, a full magazine is not reloaded, and an empty gun with no reserve
		// does not fire but tells so
		[Fact]
		public void ReloadTakesOnlyWhatTheReserveHoldsAndAnEmptyGunDoesNotFire()
		{
			using (var play = Enter(new Play()))
			{
				WeaponHuman rifle = InHand;
				Assert.Contains("txt_toast (text): Mag is full", play.Run("key R"));
				Assert.NotEqual(Controllable.State.Reload, Local.state);

				Mag(rifle).v = 10; rifle.ammoS.q = 5;
				play.Run("key R", "wait 1.5");
				Assert.Equal((15f, 0), (Mag(rifle).v, rifle.ammoS.q));

				Mag(rifle).v = 0;
				string shown = play.Run("click tg_attack", "wait 0.5", "click tg_attack");
				Assert.Contains("txt_toast (text): No ammo", shown);
				Assert.Equal((0f, 0), (Mag(rifle).v, Flying("shot_ammo_556").Length));
			}
		}

		// J18: a gun that loads round by round (vault action) takes what the reserve holds when it is short
		[Fact]
		public void ARoundByRoundReloadTakesWhatTheReserveHolds()
		{
			using (var play = Enter(new Play()))
			{
				WeaponHuman rifle = InHand;
				typeof(WeaponHuman).GetField("valutActionInfo", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(rifle, new WeaponHuman.VaultActionInfo { isVaultAction = true });
				Mag(rifle).v = 27; rifle.ammoS.q = 2;
				play.Run("key R", "wait 3.5");
				Assert.Equal((29f, 0), (Mag(rifle).v, rifle.ammoS.q));
			}
		}

		// J18: aiming, attack fires until let go; a reload meanwhile stops the fire, and the magazine is full again when it ends
		[Fact]
		public void AReloadStopsTheFireOfTheAimedRifle()
		{
			using (var play = Enter(new Play()))
			{
				WeaponHuman rifle = InHand;
				play.Run("click btn_aim", "click tg_attack", "wait 0.3", "key R");
				float left = Mag(rifle).v;
				Assert.Equal(Controllable.State.Reload, Local.state);
				Assert.True(left < 30f);
				play.Run("wait 0.6");
				Assert.Equal(left, Mag(rifle).v);
				play.Run("wait 1");
				Assert.Equal((30f, Controllable.State.Idle), (Mag(rifle).v, Local.state));
			}
		}

		// J18: the pistol aims while attack is held and fires one shot when it is let go
		[Fact]
		public void ThePistolAimsWhileHeldAndFiresWhenLetGo()
		{
			using (var play = Enter(new Play()))
			{
				play.Run("click btn_shortCut1", "wait 1.5", "click tg_attack", "wait 0.5");
				Assert.Equal((Controllable.State.Aim, 0), (Local.state, Flying("shot_ammo_9mm").Length));
				play.Run("click tg_attack");
				Assert.Equal((Controllable.State.Idle, 1, 11f), (Local.state, Flying("shot_ammo_9mm").Length, Mag(InHand).v));
			}
		}

		// J18: the knife strikes what stands in front (once per blow) and not what stands behind; a blow may be critical
		[Fact]
		public void TheKnifeHitsWhatIsInFront()
		{
			using (var play = Enter(new Play()))
			{
				PawnHuman p = Local, bot = Bot(play);
				play.Run("click btn_shortCut2", "wait 1.5");
				Vector3 pos = p.tr.position;
				bot.tr.position = pos - p.tr.forward * 1.2f;
				play.Run("wait 0.2", "click tg_attack", "click tg_attack", "wait 1");
				Assert.Equal(bot.hp.m, bot.hp.c);

				bot.tr.position = pos + p.tr.forward * 1.2f;
				StatStatic.Get(InHand.s.statSs, StatType.CrtChance).c = 1f;
				play.Run("wait 0.2", "click tg_attack", "click tg_attack", "wait 1");
				Assert.InRange(bot.hp.m - bot.hp.c, 40f * 2f * 0.9f, 40f * 2f * 1.1f);   // power 40, critical x2, give or take 10%
			}
		}

		// J18: attack let go throws a grenade in an arc that bursts where it lands; each throw takes one, and after the last the
		// grenade leaves the bar and the profile and the rifle is taken out again
		[Fact]
		public void GrenadesAreThrownAndUsedUp()
		{
			using (var play = Enter(new Play()))
			{
				PawnHuman p = Local;
				play.Run("click btn_shortCut3", "wait 1.5", "click tg_attack", "click tg_attack", "wait 0.4");
				Shot grenade = Flying("shot_grenade_frag").Single();
				Vector3 from = p.tr.position, at = grenade.tr.position;
				Assert.Equal("2", play.Text("btn_shortCut3/txt_ammo"));
				play.Run("wait 0.5");
				Assert.True(grenade.tr.position.y > at.y && Vector3.Dot(grenade.tr.position - at, p.tr.forward) > 4f);
				play.Run("wait 1.5");
				Explosion blast = Object.FindObjectsOfType<Explosion>().Single(e => e.name.StartsWith("explosion_frag"));
				Assert.InRange(blast.transform.position.y, -0.05f, 0.05f);
				Assert.InRange(Vector3.Dot(blast.transform.position - from, p.tr.forward), 15f, 25f);
				Assert.False(grenade.enabled);

				play.Run("click tg_attack", "click tg_attack", "wait 1.5", "click tg_attack", "click tg_attack", "wait 1.5");
				Assert.Null(play.Text("btn_shortCut3/txt_name"));
				Assert.DoesNotContain(p.s.thingSs, t => t.path == "grenade_frag");
				Assert.Equal(("rifle_m4", true), (InHand.s.path, Marked(0)));
				Assert.Empty(StandIn.errors);
			}
		}
	}
}