/*
 * Destroys its game object on its first update on a client; servers keep it.
 */
using UnityEngine;
using uLink;

[SDKScript]
public class DestroyOnClient : HurtMonoBehavior
{
    private void Update()
    {
        if (uLink.Network.isClient)
        {
            Object.Destroy(gameObject);
        }
    }
}
