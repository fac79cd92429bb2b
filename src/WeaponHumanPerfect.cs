/*
 * Declares a human weapon subclass that adds nothing to WeaponHuman.
 */
using UnityEngine;


public class WeaponHumanPerfect : WeaponHuman {
}
