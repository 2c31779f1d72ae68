/*
 * Describes one labelled gauge whose value and range come from caller-supplied delegates, with
 * optional colour stops for its foreground and background. The Add methods return the bar so stops
 * can be chained after construction, and each colour getter calls Value afresh and blends between
 * the two stops that bracket it.
 */
using UnityEngine;
using System.Collections.Generic;

[SDKScript]
public class MachineBar
{
    public delegate float ValueDelegate();

    public delegate Vector2 Vector2Delegate();

	public LocalizedTerm LabelKey;
    private readonly List<ColorFloatPair> _foregroundColors;
    private readonly List<ColorFloatPair> _backgroundColors;
    public ValueDelegate Value;
    public Vector2Delegate Range;

    public MachineBar(string labelKey, ValueDelegate value, Vector2Delegate range)
    {
        LabelKey = new LocalizedTerm(labelKey);
        Value = value;
        Range = range;
        _foregroundColors = new List<ColorFloatPair>();
        _backgroundColors = new List<ColorFloatPair>();
    }

    public MachineBar AddForegroundColor(ColorFloatPair color)
    {
        _foregroundColors.Add(color);
        return this;
    }

    public MachineBar AddBackgroundColor(ColorFloatPair color)
    {
        _backgroundColors.Add(color);
        return this;
    }

    public Color GetBackgroundColor()
    {
        var value = Value();
        return GetColorFromArray(value, _backgroundColors);
    }

    public Color GetForegroundColor()
    {
        var value = Value();
        return GetColorFromArray(value, _foregroundColors);
    }

    private static Color GetColorFromArray(float value, List<ColorFloatPair> list)
    {
        // No stops gives a fixed light grey; a single stop is used for every value.
        if (list.Count == 0)
        {
            return new Color32(200, 200, 200, 255);
        }
        if (list.Count == 1)
        {
            return list[0].Color;
        }

        ColorFloatPair low = null;
        ColorFloatPair high = null;
        // low ends as the largest stop strictly below the value, high as the smallest stop at or
        // above it.
        for (int i = 0; i < list.Count; i++)
        {
            var current = list[i];
            if (current.Value < value)
            {
                if (low == null || low.Value < current.Value)
                {
                    low = current;
                }
            }
            else if (current.Value >= value)
            {
                if (high == null || high.Value >= current.Value)
                {
                    high = current;
                }
            }
        }

        // A value beyond every stop takes the colour of the nearest end stop.
        if (low == null)
        {
            return high.Color;
        }
        if (high == null)
        {
            return low.Color;
        }

        // Here low < value <= high, so the divisor is positive. Stops 0 red and 100 green with
        // value 25 give percent 0.25, a quarter of the way to green; a value equal to a stop gives
        // exactly that stop's colour.
        var percent = (value - low.Value) / (high.Value - low.Value);
        return Color.Lerp(low.Color, high.Color, percent);
    }

    public void Clear()
    {
        // After this, Value and Range are null and must not be called.
        Value = null;
        Range = null;
    }
}
