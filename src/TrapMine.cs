using UnityEngine;

public class TrapMine : MonoBehaviour
{
    private Transform tr;
    public Explosion explosion;
    public float dmg = 200f;
    private void Awake()
    {
        tr = transform;
    }

    /// <summary>
    /// Any layer-8 collider sets it off. Nothing disables the mine here, so each new entry spawns
    /// another explosion.
    /// </summary>
    private void OnTriggerEnter(Collider col)
    {
        if(col.gameObject.layer == 8)
        {
            var _tr = PoolManager.ins.GetObjectFromPool(explosion.transform, tr.position, tr.rotation);
            // The blast's offense point is TrapCollision's 500: PawnHuman.Rpc_onHit guards when the defense
            // point (0 when not defending) is at least it.
            _tr.SendMessage("Init", new DmgInfo { dmg = dmg, offensePoint = 500f });
        }
    }
}
