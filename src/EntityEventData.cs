/*
 * Abstract base for entity event data, which converts implicitly into an EntityEventGroup holding
 * just that event.
 */
using System;
using ParadoxNotion.Design;
using UnityEngine;

[Serializable]
[SDKScript]
[AOTClone(PublicOnly = true, RecursiveClone = true, DoCopy = false)]
public abstract class EntityEventData
{
    public static implicit operator EntityEventGroup(EntityEventData d)
    {
        return new EntityEventGroup(d);
    }
}
