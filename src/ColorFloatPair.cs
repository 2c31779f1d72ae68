using System;
using UnityEngine;

/// <summary>
/// Utility class for utilizing color objects in a priority queue, ordered by f values
/// </summary>
public class ColorFloatPair : System.IComparable
{
    public readonly Color Color;
    public readonly float Value;

    public ColorFloatPair(Color c, float v)
    {
        Color = c;
        Value = v;
    }

    /// <summary>
    /// Sorts ascending by Value: Value 1 against 2 gives -1. A null or non-ColorFloatPair argument
    /// throws ArgumentException.
    /// </summary>
    public int CompareTo(object obj)
    {
        ColorFloatPair pair = obj as ColorFloatPair;
        if(pair == null)
        {
            throw new ArgumentException();
        }

        if(pair.Value < this.Value)
            return 1;
        if(pair.Value > this.Value)
            return -1;
        return 0;
    }
}
