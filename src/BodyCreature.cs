/*
 * A Body subclass that adds nothing to the base hooks.
 */
using JetBrains.Annotations;
using UnityEngine;

public class BodyCreature : Body
{
    public BodyCreature()
    {


    }
}
