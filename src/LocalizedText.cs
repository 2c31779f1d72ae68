/*
 * Shows a LocalizedTerm's translation in the sibling UI Text, optionally uppercased; Awake and
 * SetTerm render it, and Update rerenders whenever the term reports itself stale, as after a
 * language change.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

[SDKScript(NoMethods=false)]
public class LocalizedText : MonoBehaviour
{
	private Text _text;

	public LocalizedTerm Term;
	public bool ToUpper;

	public void SetTerm(string term)
	{
		Term = new LocalizedTerm(term);
		Refresh();
	}

	void Awake()
	{
		_text = GetComponent<Text>();
		if (!(_text))
		{
			Debug.LogError("Failed to find text on object " + this.name, this);
			return;
		}

		Refresh();
	}

	public void Refresh()
	{
		Term.Recalculate();

		if (ToUpper)
		{
			_text.text = Term.String.ToUpper();
		}
		else
		{
			_text.text = Term.String;
		}
	}

	public void Update()
	{
		if (!Term.Valid)
		{
			Refresh();
		}
	}
}
