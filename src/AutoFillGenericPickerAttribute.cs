using System;

/// <summary>
/// Fills the generic type picker from the field's type in the inspector.
/// </summary>
public class AutoFillGenericPickerAttribute : Attribute
{
}
