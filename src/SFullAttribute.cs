using System;
using UnityEngine;

/// <summary>
/// Full frequency
/// </summary>
public class SFullAttribute : Attribute
{
}
