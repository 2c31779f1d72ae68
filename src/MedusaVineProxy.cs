/*
 * Keeps the listed colliders disabled from network instantiation until OnRipe is called, which
 * enables each of them.
 */
using System.Collections.Generic;
using UnityEngine;
using uLink;

[SDKScript(NoMethods = false)]
public class MedusaVineProxy : HurtMonoBehavior
{
    public List<Collider> OnRipeColliders;

    public void OnNetInstantiate()
    {
        for (var i = 0; i < this.OnRipeColliders.Count; i++)
        {
            this.OnRipeColliders[i].enabled = false;
        }
    }

    public void OnRipe()
    {
        for (var i = 0; i < this.OnRipeColliders.Count; i++)
        {
            this.OnRipeColliders[i].enabled = true;
        }
    }
}
