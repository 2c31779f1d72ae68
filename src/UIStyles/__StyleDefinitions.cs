/*
 * Styles UI in the editor: styler components fetch their Button, Text, Image or Toggle every
 * edit-mode frame and ask UIStyleSheetManager to apply the named style, and they destroy
 * themselves once play starts. Style sheets are ScriptableObjects keeping a polymorphic BaseStyle
 * list, which is round-tripped through JSON rows that record each style's assembly-qualified type.
 * The manager walks its sheets in order, takes the first containing the key, and dispatches on the
 * target's runtime type to the matching extension Apply, which applies the first style of that
 * type with that name.
 */
using System;
using System.Collections.Generic;
using ParadoxNotion;
using ParadoxNotion.Design;
using ParadoxNotion.Serialization;
using UnityEngine;
using UnityEngine.UI;

namespace UIStyles
{
	/// <summary>
	/// Concrete stylers fix T because Unity cannot attach an open generic component; in edit mode
	/// Update reapplies the style named Key each frame, and Start destroys the styler in play mode.
	/// </summary>
	[ExecuteInEditMode]
	public abstract class UIStylerBase<T> : MonoBehaviour
	{
		public string Key;

		/// <summary>
		/// Refreshed from GetComponent on every Update, so it follows components added or removed
		/// in the editor.
		/// </summary>
		public T Object;

		public bool Recalc;

		public void Start()
		{
			if (Application.isPlaying)
			{
				UnityEngine.Object.Destroy(this);
			}
		}

		public void Update()
		{
			Recalc = false;
			// Reasserted each frame so the styler is left out of player builds.
			base.hideFlags = HideFlags.DontSaveInBuild;
			Object = GetComponent<T>();
			if (Object != null)
			{
				// The bool result is ignored, so a component whose key matches no sheet is simply
				// left unstyled.
				UIStyleSheetManager.Apply(Key, Object);
			}
		}
	}

	public class ImageStyler : UIStylerBase<Image>
	{
	}

	/// <summary>
	/// Linear name lookups over a sheet's Styles; with duplicate names the earliest matching entry
	/// wins.
	/// </summary>
	public static class StyleApplyHelpers
	{
		/// <summary>
		/// Matches a name on any style type, which is coarser than the typed Apply overloads below.
		/// </summary>
		public static bool ContainsKey(this UIStyleSheet sheet, string key)
		{
			for (int i = 0; i < sheet.Styles.Count; i++)
			{
				if (sheet.Styles[i].Name == key)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Applies only the first ToggleStyle named key; same-named styles of other types are
		/// skipped, and nothing happens when none matches.
		/// </summary>
		public static void Apply(this UIStyleSheet style, string key, Toggle toggle)
		{
			for (int i = 0; i < style.Styles.Count; i++)
			{
				ToggleStyle toggleStyle = style.Styles[i] as ToggleStyle;
				if (toggleStyle != null && toggleStyle.Name == key)
				{
					toggleStyle.Apply(toggle);
					break;
				}
			}
		}

		/// <summary>
		/// Same first-match search as the Toggle overload, restricted to ImageStyle.
		/// </summary>
		public static void Apply(this UIStyleSheet style, string key, Image image)
		{
			for (int i = 0; i < style.Styles.Count; i++)
			{
				ImageStyle imageStyle = style.Styles[i] as ImageStyle;
				if (imageStyle != null && imageStyle.Name == key)
				{
					imageStyle.Apply(image);
					break;
				}
			}
		}

		public static void Apply(this UIStyleSheet style, string key, Text text)
		{
			for (int i = 0; i < style.Styles.Count; i++)
			{
				TextStyle textStyle = style.Styles[i] as TextStyle;
				if (textStyle != null && textStyle.Name == key)
				{
					textStyle.Apply(text);
					break;
				}
			}
		}

		public static void Apply(this UIStyleSheet style, string key, Button button)
		{
			for (int i = 0; i < style.Styles.Count; i++)
			{
				ButtonStyle buttonStyle = style.Styles[i] as ButtonStyle;
				if (buttonStyle != null && buttonStyle.Name == key)
				{
					buttonStyle.Apply(button);
					break;
				}
			}
		}
	}

	public class TextStyler : UIStylerBase<Text>
	{
	}

	public class ToggleStyler : UIStylerBase<Toggle>
	{
	}

	public class ButtonStyler : UIStylerBase<Button>
	{
	}

	/// <summary>
	/// Styles is NonSerialized because it holds derived types, so StylesJSON carries its content,
	/// and the two stay in step only through the serialization callbacks below.
	/// </summary>
	[CreateAssetMenu(menuName = "UI Styles/Style Sheet")]
	public class UIStyleSheet : ScriptableObject, ISerializationCallbackReceiver
	{
		[NonSerialized]
		[AllowDerived]
		public List<BaseStyle> Styles = new List<BaseStyle>();

		/// <summary>
		/// One row per saved style: type name, JSON text, and the SerializedObjects list passed to
		/// JSONSerializer both when saving and when loading.
		/// </summary>
		[HideInInspector]
		public List<DerivedComponentJsonDataRow> StylesJSON = new List<DerivedComponentJsonDataRow>();

		public void OnBeforeSerialize()
		{
			// Rebuilt on every save, with null styles dropped, so a null slot does not survive a
			// save and reload.
			StylesJSON.Clear();
			for (int i = 0; i < Styles.Count; i++)
			{
				BaseStyle baseStyle = Styles[i];
				if (baseStyle != null)
				{
					// The runtime type is recorded, so a ButtonStyle is serialized and restored as
					// a ButtonStyle rather than as a BaseStyle.
					Type type = baseStyle.GetType();
					DerivedComponentJsonDataRow row = new DerivedComponentJsonDataRow
					{
						AssemblyQualifiedName = type.AssemblyQualifiedName
					};
					row.JsonText = JSONSerializer.Serialize(type, baseStyle, false, row.SerializedObjects);
					StylesJSON.Add(row);
				}
			}
		}

		public void OnAfterDeserialize()
		{
			Styles.Clear();
			using (IEnumerator<DerivedComponentJsonDataRow> enumerator = StylesJSON.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					DerivedComponentJsonDataRow row = enumerator.Current;
					if (row != null)
					{
						// A result that is not a BaseStyle becomes null through the as-cast yet is
						// still added; the next save drops it.
						BaseStyle style = JSONSerializer.Deserialize(Type.GetType(row.AssemblyQualifiedName), row.JsonText, row.SerializedObjects) as BaseStyle;
						Styles.Add(style);
					}
				}
			}
		}
	}

	public static class UIStyleSheetManager
	{
		/// <summary>
		/// Searched in list order; the first sheet containing a key decides the outcome for that
		/// key.
		/// </summary>
		private static List<UIStyleSheet> _sheets = new List<UIStyleSheet>();

		public static bool Apply<T>(string key, T obj)
		{
			foreach (UIStyleSheet sheet in _sheets)
			{
				// ContainsKey ignores style type, so if this sheet's style for the key is of
				// another type, the typed Apply finds nothing and true is still returned.
				if (!sheet.ContainsKey(key))
				{
					continue;
				}
				// Types are tried as Button, Text, Image, then Toggle; Unity's bool conversion is
				// false for destroyed components as well as null.
				Button button = obj as Button;
				if ((bool)button)
				{
					sheet.Apply(key, button);
					return true;
				}
				Text text = obj as Text;
				if ((bool)text)
				{
					sheet.Apply(key, text);
					return true;
				}
				Image image = obj as Image;
				if ((bool)image)
				{
					sheet.Apply(key, image);
					return true;
				}
				Toggle toggle = obj as Toggle;
				if ((bool)toggle)
				{
					sheet.Apply(key, toggle);
					return true;
				}
			}
			// Reached when no sheet holds the key or obj is none of the four handled types.
			return false;
		}
	}
}
