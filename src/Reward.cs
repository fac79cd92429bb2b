/*
 * Serializable reward data: gold and exp amounts with matching equation strings, plus lists of
 * things, reputations and relations.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class Reward
{
    public float gold;
    public float exp;
    public string equation_gold;
    public string equation_exp;
    public List<ThingInfo> thingInfos;
    public List<Reputation> reputations;
    public List<Relation> relations;

    public Reward()
    {
    }

    public bool SendTo(Pawn _reciever)
    {
        return true;
    }

    public bool HasElement()
    {
        return true;
    }
}
