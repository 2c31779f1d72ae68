/*
 * Client side of a town event. InitContainer finds, among all tracked containers, the one whose
 * guid the server sent and whose type is T. SetPlayerActive opens or closes the display window
 * when the server marks this player in or out, then raises OnInvalidated.
 */
using System;
using UnityEngine;
using uLink;

[SDKScript(Full = true)]
public class BaseTownEventClient<T> : HurtMonoBehavior where T : BaseTownEventDataContainer {
    public GameObject DisplayWindow;

    protected ISimpleWindow _window;

    public Action OnInvalidated;
    public T DataContainer;
    public bool IsActiveForMe;

    public void Start() {
        // This window must be resolved before SetPlayerActive arrives, since the activation hooks
        // use _window.
        _window = WindowManager.ResolveWindowFromPrefab(DisplayWindow).GetComponentByInterface<ISimpleWindow>();
    }

    public void OnNetInstantiate() {
        IsActiveForMe = false;
    }

    [RPC]
    public void InitContainer(string guid) {
        var enumerator = RefTrackedBehavior<BaseTownEventDataContainer>.GetEnumerator();
        if (string.IsNullOrEmpty(guid))
            return;

        while (enumerator.MoveNext()) {
            if (string.IsNullOrEmpty(enumerator.Current.Value.Guid))
                continue;
            if (enumerator.Current.Value.Guid == guid) {
                // If the guid matches but the type is wrong, the mismatch is logged and the search
                // goes on. It ends in the "Failed to find" log if no later container fits.
                if (typeof(T).IsAssignableFrom(enumerator.Current.Value.GetType())) {
                    DataContainer = (T) (object) enumerator.Current.Value;
                    return;
                }
                Debug.Log("Invalid type in town event assign: " + typeof(T).FullName + " " + enumerator.Current.Value.GetType() + " guid: " + enumerator.Current.Value.Guid);
            }
        }

        Debug.Log("Failed to find container " + guid);
    }

    [RPC]
    public virtual void SetPlayerActive(bool isOn) {
        // A repeated state is ignored, so the window opens or closes once per actual change.
        if (isOn == IsActiveForMe)
            return;

        if (isOn) {
            OnPlayerActivated();   
        }
        else {
            OnPlayerDeActivated();
        }

        IsActiveForMe = isOn;

        Debug.Log("Setting player active state to " + isOn);

        Invalidate();
    }

    protected virtual void OnPlayerActivated() {
        _window.Open();
    }

    protected virtual void OnPlayerDeActivated() {
        _window.Close();
    }

    public void Invalidate() {
        if (OnInvalidated != null)
            OnInvalidated.Invoke();
    }
}
