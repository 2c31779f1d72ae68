using System;

public static class EnumExtensions
{
	/// <summary>
	/// The attribute of type T on the enum value's field, or null.
	/// </summary>
	public static T GetAttributeOfType<T>(this Enum enumValue) where T : Attribute
	{
		var field = enumValue.GetType().GetField(enumValue.ToString());
		return field == null ? null : (T)Attribute.GetCustomAttribute(field, typeof(T), false);
	}
}
