using System;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

// An entry in the action map that Rewired uses, each binding is a single action - for example a single key on the keyboard
public struct InputBinding
{
    // name of the action
    public string ActionName;
    // The callback for the action
    public Action<InputActionEventData> Callback;
    // The update loop in which this callback is invoked
    public Rewired.UpdateLoopType UpdateLoop;
    // The event that will cause the callback to be invoked
    public InputActionEventType EventType;

    /// <summary>
    /// With the defaults the callback fires each Update while the button is pressed or repeating.
    /// </summary>
    public InputBinding(string actionName, Action<InputActionEventData> callback, InputActionEventType eventType = InputActionEventType.ButtonPressedOrRepeating, UpdateLoopType loopType = UpdateLoopType.Update)
    {
        ActionName = actionName;
        Callback = callback;
        UpdateLoop = loopType;
        EventType = eventType;
    }
}
