/*
 * Data-free marker for fields whose string values are localization term keys.
 */
using System;

[SDKScript(Full = true), System.AttributeUsage(AttributeTargets.Field)]
public class LocalizationKeyAttribute : Attribute
{
	public LocalizationKeyAttribute()
	{
	}
}
