/*
 * Item type for ammunition that carries a Shot reference, p_shot.
 */
using UnityEngine;

public class Ammo : Thing
{
    public Shot p_shot;
    public Ammo() { }
}
