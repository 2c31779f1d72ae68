/*
 * Shows a value as a plain Text label and reveals the InputField, through its CanvasGroup alpha,
 * only while the user edits it. Edits are copied back to the label. OnSubmit is raised with the
 * new text only when the text changed and is not empty, and SetValue updates the display without
 * raising it.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[SDKScriptAttribute(NoMethods = false)]
public class HurtInputField : MonoBehaviour
{
    public InputField InputField;
    private CanvasGroup _inputFieldCanvasGroup;
    public Text InputLabel;

    private bool _editing = false;

    public StringEvent OnSubmit;

    private string _currentValue;

    private void Awake()
    {
        _inputFieldCanvasGroup = InputField.GetComponent<CanvasGroup>();
      if (_inputFieldCanvasGroup == null)
      {
        Debug.LogError("Couldn't find CanvasGroup for input field");
      }
    }

    public void SetValue(string value)
    {
        _currentValue = value;
        InputLabel.text = _currentValue;

        _inputFieldCanvasGroup.alpha = 0;
    }

    public void OnBeginEdit()
    {
        _editing = true;
        _inputFieldCanvasGroup.alpha = 1;
        InputField.text = _currentValue;
    }

    public void OnEndEdit()
    {
        _editing = false;
        _inputFieldCanvasGroup.alpha = 0;

        // Ending an edit without changing the text raises nothing.
        if (_currentValue == InputField.text)
        {
            return;
        }

        _currentValue = InputField.text;
        InputLabel.text = _currentValue;

        // Clearing the field still updates the label, but the empty text is not submitted.
        if (string.IsNullOrEmpty(_currentValue))
        {
            return;
        }

        OnSubmit.SafeInvoke(_currentValue);
    }

    public bool IsEditing()
    {
        return _editing;
    }

    public void ShoutoutTest(string shout)
    {
        Debug.Log(shout);
    }
}
