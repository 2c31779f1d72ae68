// Stand-in for UnityEngine.UI selectables (Selectable, Button, Toggle, Slider, Scrollbar, ScrollRect, InputField, Dropdown, ColorBlock): values kept, events invoked when values change, as in Unity.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[Serializable]
	public struct ColorBlock
	{
		public Color normalColor { get; set; }
		public Color highlightedColor { get; set; }
		public Color pressedColor { get; set; }
		public Color disabledColor { get; set; }
		public float colorMultiplier { get; set; }
		public float fadeDuration { get; set; }
	}

	public class Selectable : UIBehaviour
	{
		public enum Transition { None = 0, ColorTint = 1, SpriteSwap = 2, Animation = 3 }

		public bool interactable { get; set; } = true;
		public Transition transition { get; set; } = Transition.ColorTint;
		/// <summary>
		/// All tints are white here; Unity's default block greys the highlighted, pressed and
		/// disabled colors.
		/// </summary>
		public ColorBlock colors { get; set; } = new ColorBlock { normalColor = Color.white, highlightedColor = Color.white, pressedColor = Color.white, disabledColor = Color.white, colorMultiplier = 1f, fadeDuration = 0.1f };
		public Graphic targetGraphic { get; set; }
		public Image image { get { return targetGraphic as Image; } set { targetGraphic = value; } }

	}

	public class Button : Selectable
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		private ButtonClickedEvent _onClick = new ButtonClickedEvent();
		public ButtonClickedEvent onClick { get { return _onClick; } set { _onClick = value; } }
	}

	public class Toggle : Selectable
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool> { }

		private bool _isOn;
		public Graphic graphic;
		public ToggleEvent onValueChanged = new ToggleEvent();

		/// <summary>Setting a new value invokes onValueChanged.</summary>
		public bool isOn
		{
			get { return _isOn; }
			// The graphic is not faded in or out to match isOn here, as Unity does.
			set { if (_isOn == value) return; _isOn = value; onValueChanged.Invoke(value); }
		}
	}

	public class Slider : Selectable
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float> { }

		private float _value, _minValue, _maxValue = 1f;
		public RectTransform fillRect { get; set; }
		public bool wholeNumbers { get; set; }
		public SliderEvent onValueChanged { get; set; } = new SliderEvent();

		public float minValue { get { return _minValue; } set { _minValue = value; Set(_value); } }
		public float maxValue { get { return _maxValue; } set { _maxValue = value; Set(_value); } }

		/// <summary>Clamped (and rounded for whole numbers); a change invokes onValueChanged.</summary>
		public float value { get { return wholeNumbers ? Mathf.Round(_value) : _value; } set { Set(value); } }

		private void Set(float input)
		{
			float v = Mathf.Clamp(input, _minValue, _maxValue);
			if (wholeNumbers) v = Mathf.Round(v);
			if (_value == v) return;
			_value = v;
			onValueChanged.Invoke(v);
		}
	}

	public class Scrollbar : Selectable
	{
		[Serializable]
		public class ScrollEvent : UnityEvent<float> { }

		private float _value;
		public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();
		public float size { get; set; } = 0.2f;

		/// <summary>Clamped to 0..1; a change invokes onValueChanged.</summary>
		public float value
		{
			get { return _value; }
			set { float v = Mathf.Clamp01(value); if (_value == v) return; _value = v; onValueChanged.Invoke(v); }
		}
	}

	public class ScrollRect : UIBehaviour, IScrollHandler
	{
		/// <summary>No layout or content motion runs here: the scroll is taken and dropped.</summary>
		public virtual void OnScroll(PointerEventData data) { }
	}

	public class InputField : Selectable
	{
		public enum ContentType { Standard = 0, Autocorrected = 1, IntegerNumber = 2, DecimalNumber = 3, Alphanumeric = 4, Name = 5, EmailAddress = 6, Password = 7, Pin = 8, Custom = 9 }

		[Serializable]
		public class SubmitEvent : UnityEvent<string> { }

		[Serializable]
		public class OnChangeEvent : UnityEvent<string> { }

		private string _text = "";
		private bool _focused;

		public ContentType contentType { get; set; }
		public int characterLimit { get; set; }
		public int caretPosition { get; set; }
		public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
		public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
		public bool isFocused { get { return _focused; } }

		/// <summary>Cut to characterLimit; a change invokes onValueChanged (onEndEdit fires when editing ends).</summary>
		public string text
		{
			get { return _text; }
			set
			{
				// Assigned text is not filtered by contentType here, unlike Unity, where an
				// IntegerNumber field drops letters from it.
				string v = value ?? "";
				if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
				if (_text == v) return;
				_text = v;
				onValueChanged.Invoke(v);
			}
		}

		/// <summary>
		/// isFocused turns true at once here; Unity defers activation to its next update, leaving
		/// isFocused false until then.
		/// </summary>
		public void ActivateInputField() { _focused = true; }

		/// <summary>Ends editing: onEndEdit gets the text, as in Unity.</summary>
		public void DeactivateInputField()
		{
			if (!_focused) return;
			_focused = false;
			onEndEdit.Invoke(_text);
		}
	}

	public class Dropdown : Selectable
	{
		[Serializable]
		public class DropdownEvent : UnityEvent<int> { }

		public class OptionData
		{
			public OptionData(string text) { this.text = text; }
			public string text { get; set; }
		}

		private int _value;
		public List<OptionData> options { get; set; } = new List<OptionData>();
		public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

		/// <summary>Clamped to the options; a change invokes onValueChanged.</summary>
		public int value
		{
			get { return _value; }
			set { int v = Mathf.Clamp(value, 0, Mathf.Max(0, options.Count - 1)); if (_value == v) return; _value = v; onValueChanged.Invoke(v); }
		}

		public void AddOptions(List<string> options) { foreach (var o in options) this.options.Add(new OptionData(o)); }
		public void ClearOptions() { options.Clear(); _value = 0; }
		/// <summary>
		/// Empty here; Unity's copies the selected option's text and image to the caption.
		/// </summary>
		public void RefreshShownValue() { }
	}
}
