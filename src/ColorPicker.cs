/*
 * Declares the UnityEvent types that carry a color, or three floats.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using UnityEngine.Events;

[Serializable]
public class ColorChangedEvent : UnityEvent<Color>
{}


public class HSVChangedEvent : UnityEvent<float, float, float>
{}
