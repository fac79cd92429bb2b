/*
 * Serializable record of a Thing with its level, quantity and a divisor that defaults to 1.
 */
using System;
using UnityEngine;

[Serializable]
public class ThingInfo
{
    public ThingInfo() { }
    public Thing thing;
    public int lv;
    public int quantity;
    public int quantityDivide = 1;
}
