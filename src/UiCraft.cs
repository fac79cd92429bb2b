/*
 * Holds the tool and ingredient slot panels for crafting.
 */
using UnityEngine;
using UnityEngine.UI;

public class UiCraft : MonoBehaviour
{
    public UiSlot uiSlot_tools;
    public UiSlot uiSlot_ingredients;

    public void OnClick_craft()
    {
    }
}
