using System;
using UnityEngine;

/// <summary>
/// Helper data structure since C# doesn't seem to like to serialize dictionary
/// </summary>
/// <typeparam name="T"></typeparam>
[Serializable]
[SDKScriptAttribute(Full=true)]
public class Pair<T>
{
    public T First;

    public T Second;

    /// <summary>
    /// Both fields default, so a Pair can be made without arguments.
    /// </summary>
    public Pair()
    {
        First = default(T);
        Second = default(T);
    }

    public Pair(T first, T second)
    {
        First = first;
        Second = second;
    }
}
