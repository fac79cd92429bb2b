/*
 * Extension helpers over lists of saved slot items.
 */
using System.Collections.Generic;
using UnityEngine;

public static class ThingStatic
{
    public static float GetTotalMass(this List<SlotItemS> thingSs)
    {
        float result = 0;
        for(int i = 0; i < thingSs.Count; i++)
        {
        }
        return result;
    }
    /// <summary>
    /// Returns true when each entry in pickupSs has a match in _pickupSs with the same p and l. An
    /// empty pickupSs gives true. Duplicates in pickupSs can all match one entry.
    /// </summary>
    public static bool IsContaineBy(this List<SlotItemS> pickupSs, List<SlotItemS> _pickupSs)
    { 
        for(int i = 0; i < pickupSs.Count; i++)
        {
           var pickupS = pickupSs[i];

            if (_pickupSs.Exists(x => x.p == pickupS.p && x.l == pickupS.l) == false) return false;
        }
        return true;
    }
}
