using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TransactionInfo
{
    public ITransactable from;
    public ITransactable to;
    public SlotItemS siSToBeRemained;
    public SlotItemS siSToBeMoved;
    public SlotItemS siSToBeStacked;
    public bool isExceedMassCapa;
    public bool isTransactAll;
}

public static class Transaction
{
    /// <summary>
    /// Moves _qunatity of an item between inventories, stacking onto a matching path and level when
    /// the item can stack. The returned info tells callers what was removed, moved or stacked.
    /// </summary>
    public static TransactionInfo Transact(ITransactable _from, ITransactable _to, SlotItemS _siSOfFrom, int _qunatity)
    {
        TransactionInfo _ti = new TransactionInfo();
        _ti.from = _from;
        _ti.to = _to;

        // if from is equal to to, return without transaction
        if (_to == _from)
        {
            _ti.isExceedMassCapa = false;
            return _ti;
        }

        // Total mass is per-item mass times quantity, e.g. 2.5 × 4 = 10. The receiver must accept
        // it before the sender's load is reduced by it. A container counts its load in CheckMass,
        // a character in AddMass, so each side changes once by what moved.
        float _mass = _siSOfFrom.statSs.Get(StatType.Mass).c * _qunatity;
        if (_to.CheckMass(_mass))
        {
            _ti.isExceedMassCapa = false;
            _from.CheckMass(-_mass);
            _to.AddMass(_mass);
            _from.AddMass(-_mass);
        }
        else
        {
            _ti.isExceedMassCapa = true;
            return _ti;
        }

        // remove from target
        var _fromSiSs = _from.GetSiSs();
        SlotItemS siSRemoved = _siSOfFrom;
        // If the quantity moved is at least the stack size, the whole slot item leaves the source.
        if (siSRemoved.GetQuantity() > _qunatity)
        {
            _ti.isTransactAll = false;
        }
        else
        {
            _ti.isTransactAll = true;
        }

        // if the thing can stack, and target has same one, stack            
        if ((_siSOfFrom.p as Thing)?.canStack == true)
        {
            // A stack must match both path and level; different levels stay separate.
            _ti.siSToBeStacked = _to.GetSiSs().Find(x => x.path == _siSOfFrom.path && x.l == _siSOfFrom.l);
        }

        if (_ti.siSToBeStacked != null)
        {
            if (_ti.isTransactAll)
            {
                _fromSiSs.Remove(siSRemoved);
            }
            else
            {
                siSRemoved.SetQuantity(siSRemoved.GetQuantity() - _qunatity);
                _ti.siSToBeRemained = siSRemoved;
            }

            _ti.siSToBeStacked.SetQuantity(_ti.siSToBeStacked.GetQuantity() + _qunatity);

            // Quest gathering is reported only for locally controlled sides.
            if (_from is Controllable && ((Controllable)_from).isLocal)
            {
                QuestManager.ins.OnThingGathered(_ti.siSToBeStacked, _qunatity, (Controllable)_from);
            }

            if (_to is Controllable && ((Controllable)_to).isLocal)
            {
                QuestManager.ins.OnThingGathered(_ti.siSToBeStacked, _qunatity, (Controllable)_to);
            }
        }

        // if not, move
        else
        {
            if (_ti.isTransactAll)
            {
                // move off all
                _fromSiSs.Remove(siSRemoved);
                _to.GetSiSs().Add(siSRemoved);
                _ti.siSToBeMoved = siSRemoved;
            }

            else
            {
                // create split thing to move
                SlotItemS _thingToMove = siSRemoved.Duplicate();
                _thingToMove.p = Resources.Load<SlotItem>(_thingToMove.path);
                _thingToMove.SetQuantity(_qunatity);

                siSRemoved.SetQuantity(siSRemoved.GetQuantity() - _qunatity);

                _to.GetSiSs().Add(_thingToMove);
                _ti.siSToBeMoved = _thingToMove;
                _ti.siSToBeRemained = siSRemoved;
            }

            if (_from is Controllable && ((Controllable)_from).isLocal)
            {
                QuestManager.ins.OnThingGathered(_ti.siSToBeMoved, _qunatity, (Controllable)_from);
            }

            if (_to is Controllable && ((Controllable)_to).isLocal)
            {
                QuestManager.ins.OnThingGathered(_ti.siSToBeMoved, _qunatity, (Controllable)_to);
            }
        }

        siSRemoved = null;
        return _ti;
    }
}
