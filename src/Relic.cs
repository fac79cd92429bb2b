/*
 * A destroyable relic that records its index in its tag's relic list. It takes damage only from
 * locally owned sources and tells GameManager after each hit.
 */
using UnityEngine;

public class Relic : Destroyable
{
    //vars
    public int idxInStageFactionRelics;

    protected override void Start()
    {
        base.Start();

        idxInStageFactionRelics = Stage.ins.relics[tag].IndexOf(this);

    }

    public override void OnHit(DmgInfo _d)
    {
        // A relic already at zero hp or below ignores further hits.
        if (hp.c <= 0) return;
        if (!_d.from.pView.isMine) return;


        hp.c -= _d.dmg;
        GameManager.ins.OnRelicAttacked(this);
    }

}
