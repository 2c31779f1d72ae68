/*
 * Attribute whose Key replaces an enum value's name when TryTranslation looks that value up.
 */
using System;

[SDKScript(Full = true)]
public class ExplicitLocalizationKeyAttribute : Attribute
{
	public string Key;

	public ExplicitLocalizationKeyAttribute(string key)
	{
		Key = key;
	}
}
