/*
 * Adds a LinkPrefab extension to QuestS lists that loops over each entry.
 */
using System.Collections.Generic;
using UnityEngine;

public static class SimpleQuestStatic
{
    public static void LinkPrefab(this List<QuestS> _questSs)
    {
        for (int i = 0; i < _questSs.Count; i++)
        {
        }
    }
}
