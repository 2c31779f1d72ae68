/*
 * Component whose only data is an IsNetworked flag.
 */
using UnityEngine;

[SDKScript(Full = true), HurtDBPublish]
public class HurtDBProxyObject : HurtMonoBehavior
{
    public bool IsNetworked;
}
