/*
 * On Start, broadcasts OnNetInstantiate with server-sent message info, as though the server had
 * instantiated this object.
 */
using uLink;
using UnityEngine;
using NetworkMessageInfo = uLink.NetworkMessageInfo;

public class FakeNetworkInstantiate : HurtMonoBehavior
{
    public void Start()
    {
        gameObject.SendMessage("OnNetInstantiate", new NetworkMessageInfo(NetworkPlayer.server));
    }
}
