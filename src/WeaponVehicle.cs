/*
 * Fires a vehicle weapon from every fire root at once, each with its own muzzle effect. Use maps
 * press and release to firing by weapon type. For local shots, SingleFire checks a magazine or
 * else a heat gauge, and clears canShot when the magazine runs out or the gun overheats.
 * Coroutines started by InitInstance for the local owner then restore canShot, one refilling the
 * magazine and one cooling the heat and driving the crosshair heat bars.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class WeaponVehicle : WeaponBase {
	[SerializeField] Transform[] fireRoots;
    [SerializeField] ParticleSystem p_muzzlePtc;
	ParticleSystem[] muzzlePtcs;
    [SerializeField]
    int shotsPerFire = 1;
	bool isOnShot;
	bool isLocalCtrl;
	StatS heatCapa;
	Shot shot;

	bool canShot = true;

	protected override void Awake() {
		base.Awake();
		aSource_shot = GetComponent<AudioSource>();
		s.owner = GetComponentInParent<Pawn>();

		// One muzzle particle per fire root, indexed the same way, so SingleFireShot plays the one
		// at its own root.
		if (p_muzzlePtc) {
			muzzlePtcs = new ParticleSystem[fireRoots.Length];
			for (int i = 0; i < fireRoots.Length; i++) {
				muzzlePtcs[i] = Instantiate(p_muzzlePtc);
				muzzlePtcs[i].gameObject.AttachTo(fireRoots[i]);
			}
		}

		if (ac_fire) aSource_shot.clip = ac_fire;
	}

	public override SlotItem InitInstance(Controllable _owner, SlotItemS _s) {
		base.InitInstance(_owner, _s);
		isLocalCtrl = _owner.isLocal;
		// Each boarding inits the weapon again: the last boarding's loops stop, the lock they would
		// have lifted is lifted, and the checks below start anew.
		StopAllCoroutines();
		canShot = true;

		if (isLocalCtrl) {
			var st_reloadTime = StatStatic.Get(s.statSs, StatType.ReloadTime);
			var st_heatDelay = StatStatic.Get(s.statSs, StatType.HeatDelay);
			heatCapa = StatStatic.Get(s.statSs, StatType.HeatCapa);

			if (st_reloadTime != null) StartCoroutine(IEnum_checkAmmo(st_reloadTime));
			if (heatCapa != null && st_heatDelay != null) StartCoroutine(IEnum_checkHeat(st_heatDelay));
		}

		gameObject.SetActive(true);
		return this;
	}

	public override SlotItem Use(Controllable _ctrl, bool isOn, Actor _to = null, int _idx = 0) {
		// While locked by an empty magazine or overheat, both press and release are ignored.
		if (!canShot) return null;

		if (isOn) {
			// Press fires automatic rifles, missiles and unlisted types; Spread and AmorPiercing
			// fire on release.
			switch(type) {
				case Thing.Type.AutomaticRifle:
					isOnShot = true;
					// One fire loop at a time: a loop still waiting out the last press's interval stops.
					StopCoroutine("IEnum_automaticFire");
					StartCoroutine("IEnum_automaticFire");
					break;
                case Thing.Type.Missile:
                    SingleFire(_to);
                    // The missile's target gets the last spawned shot through OnEnemyShotFired, if
                    // it has a receiver.
                    if (_to) _to.SendMessage("OnEnemyShotFired", shot, SendMessageOptions.DontRequireReceiver);
                    break;
                case Thing.Type.Spread:
                    break;
                case Thing.Type.AmorPiercing:
                    break;
                default:
					SingleFire(null);
					break;
			}
		} else {
			switch(type) {
				case Thing.Type.AutomaticRifle:
					isOnShot = false;
					break;
                case Thing.Type.Spread:
                    SingleFireSpread();
                    break;
                case Thing.Type.AmorPiercing:
                    SingleFire(null);
                    break;
                default:
					break;
			}			
		}
		return this;
	}

	void SingleFire(Actor _to) {
		if (isLocalCtrl) {
            if (ammoInMag != null) {
                // Each fire takes one round per root: with 2 roots and 5 rounds, fires leave 3,
                // then 1, and 1 < 2 locks firing until IEnum_checkAmmo refills.
                if (ammoInMag.v >= fireRoots.Length) {
                    CrossHair.ins.Shot(28f);
                    ammoInMag.v -= fireRoots.Length;
                    SingleFireShot(_to);
                }
                if (ammoInMag.v < fireRoots.Length) {
                    isOnShot = false;
                    canShot = false;
                }
            } else if (heatCapa != null) {
                CrossHair.ins.Shot(28f);
                // Heat gains 1 per fire with no cap here; IEnum_checkHeat applies the limit.
                heatCapa.c++;
                SingleFireShot(_to);
            }
        }
        else SingleFireShot(_to);
    }

	void SingleFireShot(Actor _to) {
        for (int i = 0; i < fireRoots.Length; i++) {
            // Each root gets its own random tilt of up to accuracyFactor.c degrees per axis.
            Quaternion r = Quaternion.Euler(UnityEngine.Random.insideUnitSphere * accuracyFactor.c);
            shot = PoolManager.ins.GetShot(p_shot, fireRoots[i].position, fireRoots[i].rotation * r);
            // The shot flies for the ride's rider (whose team it spares), or for a pawn owner.
            shot.Init(new DmgInfo { dmg = power.c, p = p_shot, from = s.owner is Ride ? ((Ride)s.owner).rider : (Controllable)s.owner, offensePoint = offensePoint, speed = shotSpeed.c });
            if (p_muzzlePtc) muzzlePtcs[i].Play();
            aSource_shot.PlayOneShot(ac_fire);
        }
    }

    void SingleFireSpread() {
        for (int i = 0; i < fireRoots.Length; i++) {
            if (p_muzzlePtc) muzzlePtcs[i].Play();
            aSource_shot.Play();
        }
    }

    IEnumerator IEnum_automaticFire() {
		while(isOnShot) {
            SingleFire(null);
			// Releasing sets isOnShot false, so the loop ends after its current wait.
			yield return new WaitForSeconds(atkInterval.c);
		}
	}

	IEnumerator IEnum_checkHeat(StatS _heatDelay) {
		yield return null;
		yield return null;
		heatCapa.c = 0f;
		// Computed once, so the fill shows heat as a share of the max read when the loop starts.
		float heatCapaModiReverse = 1f / heatCapa.m;

		while (true) {
			if (canShot) {
				var heatFactor = heatCapa.c * heatCapaModiReverse;

                CrossHair.ins.img_heatL.fillAmount = heatFactor;
				CrossHair.ins.img_heatR.fillAmount = heatFactor;

				// Every 0.1 s heat cools by 1; if it still exceeds the max, for example 25 cooling
				// to 24 against 20, firing locks.
				if (heatCapa.c > 0f) {
					heatCapa.c--;
					if (heatCapa.c > heatCapa.m) {
						isOnShot = false;
						canShot = false;
					}
				}
			} else {
				print("ui update...by leantween");
				// While locked, it waits the heat delay, cools by 1 and unlocks, and the next pass
				// checks the max again.
				yield return new WaitForSeconds(_heatDelay.c);

				heatCapa.c--;
				var heatFactor = heatCapa.c * heatCapaModiReverse;
				CrossHair.ins.img_heatL.fillAmount = heatFactor;
				CrossHair.ins.img_heatR.fillAmount = heatFactor;

				canShot = true;
			}
			yield return new WaitForSeconds(0.1f);
		}
	}
	IEnumerator IEnum_checkAmmo(StatS _reloadTime) {
		yield return null;
		yield return null;

		while (true) {
			if (!canShot) {
				// The refill waits the reload time, then fills the magazine to magCapa.c.
				yield return new WaitForSeconds(_reloadTime.c);

				ammoInMag.v = magCapa.c;
				canShot = true;
            }	
			yield return new WaitForSeconds(0.1f);
		}
	}
}
