using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Class DelegateExtensions.
/// </summary>
[SDKScript(Full = true)]
public static class DelegateExtensions
{
    /// <summary>
    /// Safely invoke the <see cref="Action"/>.
    /// </summary>
    /// <param name="action">The action.</param>
    public static void SafeInvoke(this Action action)
    {
        // Calling a null delegate throws, so nothing happens when no handler is set.
        if (action != null)
            action();
    }

    /// <summary>
    /// Safely invoke the <see cref="Action"/> with potential type-variable passed in.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="action">The action.</param>
    /// <param name="var">The variable.</param>
    public static void SafeInvoke<T>(this Action<T> action, T var)
    {
        if (action != null)
            action(var);
    }

    /// <summary>
    /// Safely invoke the <see cref="Func{T}"/> with potential type-variable returned.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="action">The action.</param>
    /// <returns></returns>
    public static T SafeInvoke<T>(this Func<T> action)
    {
        // A missing Func yields default(T): null for reference types, and 0 or false for value
        // types. Callers cannot tell this apart from a real result.
        return action != null ? action() : default(T);
    }
    /// <summary>
    /// Safely invoke the <see cref="UnityAction"/>.
    /// </summary>
    /// <param name="action">The action.</param>
    public static void SafeInvoke(this UnityAction action)
    {
        if (action != null)
            action();
    }
    /// <summary>
    /// Safely invoke the <see cref="UnityEvent{T}"/> with potential type-variable passed in.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="action">The action.</param>
    /// <param name="var">The variable.</param>
    public static void SafeInvoke<T>(this UnityEvent<T> action, T var)
    {
        // This guards against the event field never being assigned. A non-null event with no
        // listeners is still invoked and does nothing.
        if (action != null)
            action.Invoke(var);
    }
    /// <summary>
    /// Safely invoke the <see cref="UnityEvent"/>.
    /// </summary>
    /// <param name="eventToInvoke"></param>
    public static void SafeInvoke(this UnityEvent eventToInvoke)
    {
        // This is the same null guard as the generic overload, written as an early return.
        if (eventToInvoke == null)
            return;
        eventToInvoke.Invoke();
    }
}
