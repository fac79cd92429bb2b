/*
 * Thing subtype adding only a constructor; its behaviour is inherited unchanged.
 */
using UnityEngine;

public class Installable : Thing
{
    public Installable() { }
}
