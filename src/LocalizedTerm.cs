/*
 * Serializable term key with a cached translation and the language it was made for; constructing
 * or setting Term retranslates through LocalizationUtilities.TryTranslation, and Valid reports a
 * stale cache.
 */
using UnityEngine;
using I2.Loc;

[SDKScript(Full = true),System.Serializable]
public struct LocalizedTerm
{
	[LocalizationKey, SerializeField]
	private string _term;

	[System.NonSerialized]
	public string Language;

	[System.NonSerialized]
	public string String;

	public LocalizedTerm(string term = "")
	{
		_term = term;
		String = string.Empty;
		Language = I2.Loc.LocalizationManager.CurrentLanguage;

		Recalculate();
	}

	public string Term 
	{
		get
		{
			return this._term;
		} 
		set
		{
			this._term = value;
			Recalculate();
		}
	}

	public bool Valid
	{
		get
		{
			if (Language != I2.Loc.LocalizationManager.CurrentLanguage)
			{
				return false;
			}

			if ((string.IsNullOrEmpty(String) && !string.IsNullOrEmpty(Term)))
			{
				return false;
			}

			return true;
		}
	}

	public void Recalculate()
	{
		// An empty term leaves String and Language as they were, and Valid then checks only the
		// language.
		if (string.IsNullOrEmpty(Term))
		{
			return;
		}

		String = LocalizationUtilities.TryTranslation(Term);
		Language = I2.Loc.LocalizationManager.CurrentLanguage;
	}
}
