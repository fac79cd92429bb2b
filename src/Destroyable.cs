/*
 * Damageable actor whose hp drains on each hit. As it drains, the actor swaps through staged
 * damage meshes and bursts pooled debris at each stage change; at zero it spawns a destroy effect
 * and removes itself. Start turns the inspector hp into the maximum and precomputes the
 * reciprocals that OnHit uses to map remaining hp to a stage index; the mark controller found in
 * Awake displays that hp. A networked scene object owned here is removed through Photon; every
 * other case destroys the local object.
 */
using Sirenix.OdinInspector;
using System.Collections;
using UnityEngine;

public class Destroyable : Actor, IDestroyable
{
    [SerializeField] protected GameObject[] destroyedGos;
    [SerializeField] protected Transform p_onHit;
    [SerializeField] protected Transform p_onDestroy;
    public StatS hp;
    protected int destroyedGoIdx;
    protected int lastDestroyedGoIdx;
    protected float destroySpan;
    protected float initHpR;
    protected UiMarkController uiMarkCtrl;
    protected Transform[] trs = new Transform[3];
    protected Rigidbody[] rgs = new Rigidbody[3];

    protected override void Awake()
    {
        base.Awake();
        uiMarkCtrl = GetComponent<UiMarkController>();        
    }

    // Use this for initialization
    protected virtual void Start()
    {              
        // The current hp set in the inspector becomes the maximum, so the object starts at full
        // health.
        hp.m = hp.c;
        // Each damage stage covers an equal share of the hp; the last stage is the whole look.
        initHpR = 1f / hp.m;
        // For example, 4 stages give a span of 0.25; with no stages this is float infinity, but
        // OnHit skips staging then.
        destroySpan = 1f / destroyedGos.Length;
        // Holds the stage shown now; staging only ever moves toward lower indices.
        lastDestroyedGoIdx = destroyedGos.Length - 1;
        uiMarkCtrl.hp = hp;
        uiMarkCtrl.Init(fullName.ToStr(), icon);        
    }

    #region interface
    public virtual void OnHit(DmgInfo _d)
    {
        // Hits after hp reaches zero are ignored, so the kill report and destruction happen on the
        // killing hit only.
        if (hp.c <= 0f) return;

        if(_d.from.isLocal)
        {
            uiMarkCtrl.uiMark.OnHit();            
        }

        hp.c -= _d.dmg;

        // mesh destroy
        if (destroyedGos.Length > 0)
        {
            // Example with max hp 100 (initHpR 0.01) and 4 stages: hp 60 gives 0.6 / 0.25 = 2.4,
            // ceil 3, index 2; hp at or below zero gives a negative index, so no stage is shown.
            destroyedGoIdx = Mathf.CeilToInt(hp.c * initHpR / destroySpan) - 1;
            // A hit that skips several stages destroys only the stage shown and activates the new
            // one; the stages in between are never activated.
            if (destroyedGoIdx < lastDestroyedGoIdx)
            {
                Destroy(destroyedGos[lastDestroyedGoIdx]);
                // Runs on the pool, so the debris still goes back when this object is destroyed.
                PoolManager.ins.StartCoroutine(IEnum_burstDebris());                

                if(destroyedGoIdx >= 0)
                {
                    destroyedGos[destroyedGoIdx].SetActive(true);
                }                
            }

            lastDestroyedGoIdx = destroyedGoIdx;
        }

        // destroy
        if (hp.c <= 0f)
        {
            // The kill is reported before removal, crediting the sender in the damage info.
            QuestManager.ins.OnActorKilled(this, _d.from);

            if (p_onDestroy)
            {
                // The destroy effect appears at the actor's centre, its position plus
                // centerOffset.
                PoolManager.ins.GetObjectFromPool(p_onDestroy, tr.position + centerOffset, tr.rotation);
            }

            if (PhotonNetwork.inRoom && pView != null && pView.isSceneView && pView.isMine)
            {
                PhotonNetwork.Destroy(gameObject);
                return;
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }

    public void OnBlock(DmgInfo _d)
    {

    }
    #endregion

    /// <summary>
    /// Launches three pooled debris pieces and returns them to the pool after 3 s. Each burst keeps
    /// its own pieces, so overlapping bursts each return theirs.
    /// </summary>
    IEnumerator IEnum_burstDebris()
    {
        var trs = new Transform[3];
        var rgs = new Rigidbody[3];
        for (int i = 0; i < 3; i++)
        {
            trs[i] = PoolManager.ins.GetObjectFromPool(p_onHit.transform, tr.position + Vector3.up, Quaternion.identity);
            var _tr = trs[i];
            _tr.gameObject.SetActive(true);
            rgs[i] = _tr.GetComponent<Rigidbody>();
            var _rg = rgs[i];
            _rg.isKinematic = false;
            _rg.useGravity = true;
            _rg.maxAngularVelocity = 50f;
            _rg.AddForce((UnityEngine.Random.insideUnitSphere + Vector3.up) * 7f, ForceMode.Impulse);
            _rg.AddTorque(UnityEngine.Random.insideUnitSphere * 50f, ForceMode.Impulse);
        }

        yield return new WaitForSeconds(3f);        

        for (int i = 0; i < 3; i++)
        {
            // Motion is cleared so the pieces go back to the pool at rest.
            rgs[i].velocity = Vector3.zero;
            rgs[i].angularVelocity = Vector3.zero;
            PoolManager.ins.ReturnObjToPool(trs[i]);
        }
    }
}
