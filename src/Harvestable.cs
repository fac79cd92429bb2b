/*
 * Interactable subtype adding only a constructor; its behaviour is inherited unchanged.
 */
using UnityEngine;

public class Harvestable : Interactable
{
    public Harvestable() { }
}
