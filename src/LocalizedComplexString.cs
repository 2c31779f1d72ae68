/*
 * Pairs a string with the I2 language that was current when it was built; Valid turns false as
 * soon as the current language differs.
 */
using UnityEngine;
using System;

public struct LocalizedComplexString
{
	public string String;
	public string Language;

	public LocalizedComplexString(string s)
	{
		String = s;
		Language = I2.Loc.LocalizationManager.CurrentLanguage;
	}

	public bool Valid
	{
		get
		{
			if (Language == I2.Loc.LocalizationManager.CurrentLanguage)
			{
				return true;
			}

			return false;
		}
	}
}
