using System;
using UnityEngine;

/// <summary>
/// Slow Frequency
/// </summary>
public class SFreqAttribute : Attribute
{
}
