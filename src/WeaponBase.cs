/*
 * WeaponBase adds combat stats and an ammo link to Thing. InitInstance builds or updates the saved
 * stats for the current level and skin, caches each stat by type, and takes the shot prefab from
 * the ammo. It then reaches InitAmmoS(false) through InitS. InitAmmoS finds the matching ammo
 * stack in the owner's saved things or creates one. HasAmmo and GetAmmoOf read ammoS, so they need
 * that setup done with ammo assigned.
 */
using Sirenix.OdinInspector;
using UnityEngine;

public class WeaponBase : Thing
{
    #region Field  
    protected StatS power;
    protected ActorData ammoInMag;
    protected StatS magCapa;
    protected StatS atkInterval;
    protected StatS atkRange;
    protected StatS knockBack;
    protected StatS crtChance;
    protected StatS crtRate;
    protected StatS accuracyFactor;
    protected StatS shotSpeed;
    protected StatS reloadReduceRate;
    [HideInInspector]
    public SlotItemS ammoS;
    [FoldoutGroup("WeaponBase")]
    public Thing ammo;
    [FoldoutGroup("WeaponBase")]
    public Shot overridePShot;
    protected Shot p_shot;
    protected AudioSource aSource_shot;
    // Sound     
    [FoldoutGroup("WeaponBase")]
    public AudioClip ac_fire;
    [FoldoutGroup("WeaponBase")]
    public AudioClip ac_reload;
    [FoldoutGroup("WeaponBase")]
    public AudioClip ac_ready;
    [FoldoutGroup("WeaponBase")]
    public AudioClip ac_hide;
    [FoldoutGroup("WeaponBase")]
    public AudioClip ac_aim;
    [FoldoutGroup("WeaponBase")]
    public System.Collections.Generic.List<BuffS> buffSsOnHit;
    [FoldoutGroup("WeaponBase")]
    public float offensePoint;
    [FoldoutGroup("WeaponBase")]
    public float defensePoint;



    #endregion // Field

    public override SlotItem InitInstance(Controllable _owner, SlotItemS _s)
    {
        base.InitInstance(_owner, _s);
        aSource_shot = _owner.aSource;
        pView = _owner.pView;
        // The stats must be created or updated before the Get calls below, or the cached
        // references would miss the current level and skin.
        StatStatic.CreateOrUpdateStatSs(s.statSs, this, _owner, _s.l, statRs, _s.skinS);
        power = StatStatic.Get(s.statSs, StatType.Power);
        atkInterval = StatStatic.Get(s.statSs, StatType.AtkInterval);
        atkRange = StatStatic.Get(s.statSs, StatType.AtkRange);
        knockBack = StatStatic.Get(s.statSs, StatType.KnockBack);
        crtChance = StatStatic.Get(s.statSs, StatType.CrtChance);
        crtRate = StatStatic.Get(s.statSs, StatType.CrtRate);
        magCapa = StatStatic.Get(s.statSs, StatType.MagCapa);
        accuracyFactor = StatStatic.Get(s.statSs, StatType.AccuracyFactor);
        shotSpeed = StatStatic.Get(s.statSs, StatType.ShotSpeed);
        reloadReduceRate = StatStatic.Get(s.statSs, StatType.ReloadReduceRate);
        ammoInMag = ActorStatic.Get(s.datas, ActorData.Type.AmmoInMag);
        // The cast throws if the assigned ammo is not an Ammo.
        if (ammo != null) p_shot = ((Ammo)ammo).p_shot;
        InitS(_owner, s, s.l);      
        return this;
    }
    public void InitS(Controllable _ctrl, SlotItemS _s, int _lv)
    {
        InitAmmoS(false);
    }
    public void InitAmmoS(bool _isRefill)
    {
        // The owner is a Pawn or a Ride; its saved things hold the ammo.
        var thingSs_ = s.owner is Ride ? ((Ride)s.owner).s.thingSs : ((Pawn)s.owner).s.thingSs;
        if (ammo != null)
        {
            //ammo인스턴스 초기화/////////////////////////
            ammoS = thingSs_.Find(x => x.path == ammo.s.path);
            bool split = false;
            if (ammoS == null)
            {
                ammoS = ammo.s.Duplicate();
                // The new stack gets its prefab and owner, so the inventory can show and trade it.
                ammoS.p = ammo;
                ammoS.owner = s.owner;
                thingSs_.Add(ammoS);
                split = true;
            }
             
            if (split || _isRefill)
            {
                // For example, packUnit 30 gives a stack of 150. With magCapa.m at 30, the
                // magazine is filled to 30 and the stack drops to 120. A refill resets both values
                // rather than adding to them.
                ActorStatic.SetQuantity(ammoS, ammo.packUnit*5);

                if (ammoInMag != null && magCapa != null)
                {
                    ammoInMag.v = magCapa.m;
                     ActorStatic.ChangeQuantity(ammoS, (int)-ammoInMag.v);                                      
                }
            }
        }
    }
    public bool HasAmmo()
    {
        // Rounds in either the reserve stack or the magazine count. A null ammoS throws here.
        if (ammoS.q > 0)
            return ammoS.q > 0 || ammoInMag.v > 0;
        else
            return ammoInMag.v > 0;
    }
    public void SetAmmoS(SlotItemS _siS)
    {
        ammoS = _siS;
    }
    /// <summary>
    /// Looks up the controllable's own stack by prefab p, not by path. Controllables other than
    /// Pawn and Ride get null. ammoS must already be set.
    /// </summary>
    public SlotItemS GetAmmoOf(Controllable _ctrl)
    {
        if (_ctrl is Pawn)
        {
            return ((Pawn)_ctrl).s.thingSs.Find(x => x.p == ammoS.p);
        }
        else if (_ctrl is Ride)
        {
            print(_ctrl.name + "/" + ammoS.p.name);
            return ((Ride)_ctrl).s.thingSs.Find(x => x.p == ammoS.p);
        }
        else return null;
    }
}
