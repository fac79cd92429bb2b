/*
 * Carries the data for one hit. DmgInfo is a struct, so each assignment or argument passes a copy,
 * and setting a property on a copy does not change the original. DmgInfo_Beam is a class and is
 * shared by reference.
 */
using UnityEngine;

public struct DmgInfo
{
    public float dmg                     { get; set; }
    public RaycastHit hit                { get; set; }
    public Controllable from             { get; set; }
    public Actor to                      { get; set; }
    public Vector3 force                 { get; set; }
    public Shot p                        { get; set; }
    public float offensePoint            { get; set; }
    public float crtRate                 { get; set; }
    public float speed                   { get; set; }
    public DmgType dmgType               { get; set; }
    public BuffType buffType             { get; set; }
    public int buffLv                    { get; set; }    
}

public class DmgInfo_Beam
{
    public float dmg { get; set; }
    public RaycastHit hit { get; set; }
    public WeaponBase weapon { get; set; }
    public Transform fireRoot { get; set; }
}
