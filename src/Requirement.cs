/*
 * Serializable requirement data: a level and lists of stats, masteries, slot items and relations,
 * plus a stored point count for satisfied item conditions.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class Requirement
{
    public int lv;
    public List<StatS> stats;
    public List<Mastery> masteries;
    public List<SlotItemS> slotItems;
    public List<Relation> relations;

    public int satisfiedConditionItemsPoint;

    public Requirement()
    {
    }

    public int GetSatisfiedConditionItemsPoint(Pawn pawn)
    {
        int point = 0;
        for (int i = 0; i < slotItems.Count; i++)
        {
            var result = slotItems[i];
        }

        return point;
    }

    public bool IsSatisfiedBy(PawnS _pawnS)
    {
        return false;
    }

    public bool CheckCondition(float relation, List<StatS> stats, List<SlotItemS> pickupSs, List<SlotItemS> skillSs)
    {
        return true;
    }
}
