/*
 * Forwards each OnNetInstantiate and OnNetDestroy message it receives to the components listed in
 * Receivers, in array order, using SendMessage so a receiver without the method is skipped.
 */
using UnityEngine;

[SDKScript]
public class NetMessageRouter : HurtMonoBehavior {

    [Tooltip("Components to receive OnNetInstantiate and OnNetDestroy messages")]
    public Component[] Receivers;

    public void OnNetInstantiate () {
        for ( int i = 0; i < Receivers.Length; i++ ) {
            Receivers[i].SendMessage("OnNetInstantiate", SendMessageOptions.DontRequireReceiver);
        }
    }

    public void OnNetDestroy () {
        for ( int i = 0; i < Receivers.Length; i++ ) {
            Receivers[i].SendMessage("OnNetDestroy", SendMessageOptions.DontRequireReceiver);
        }
    }
   
}
