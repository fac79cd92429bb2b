/*
 * Serializable progress record for one quest: the Quest reference p is excluded from
 * serialization.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class QuestS
{
    [NonSerialized]
    public Quest p;
    public int id;
    public bool isCompleted;
    public int clearCnt;
    public int stepIdx;
    public int stepDataIdx;
    public Dictionary<string, int> cnts;
}
