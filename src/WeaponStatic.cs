/*
 * Checks whether a pawn's saved things hold a stack whose p equals the given ammo's p.
 */
using UnityEngine;

public static class WeaponStatic
{
    public static bool HasAmmo(this Pawn _pawn, Ammo _ammo)
    {
        return _pawn.s.thingSs.Exists(x => x.p == _ammo.s.p);
    }
}
