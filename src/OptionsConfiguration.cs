/*
 * Holds the player's graphics, control, sound and language settings as serializable fields. Each
 * field is tagged with an attribute giving the options menu tab, category key and label key it
 * appears under. PropagatePotato forces a fixed set of low-cost values while PotatoMode is on.
 * ValidateOptions walks the public fields by reflection and clamps every field that carries a
 * range attribute into its bounds. Nested enums list the choices for the enum-typed options, and
 * each value carries a localization key.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering;

[Serializable]
public class OptionsConfiguration : IOptionProvider
{
	/// <summary>
	/// Overwrites fifteen settings with their cheapest values, but only while PotatoMode is true.
	/// The method keeps no copy of the earlier values, so turning PotatoMode off does not bring
	/// them back here.
	/// </summary>
	public void PropagatePotato()
	{
		if (this.PotatoMode)
		{
			this.TerrainQuality = OptionsConfiguration.ETerrainQuality.Low;
			this.SSAOOn = false;
			this.EyeAdaptation = false;
			this.RenderingPath = OptionsConfiguration.ERenderPath.Forward;
			this.AnimationQuality = OptionsConfiguration.EAnimationQuality.Low;
			this.AntiAliasingOn = false;
			this.GodRaysOn = false;
			this.RealtimeReflectionProbes = false;
			// Two stays inside the 0 to 3 range that MaxQueuedFrames declares, so a later
			// ValidateOptions call leaves it unchanged.
			this.MaxQueuedFrames = 2;
			this.ShadowQuality = OptionsConfiguration.EShadowQuality.Off;
			this.PixelPerfectCanvas = false;
			this.TextureResolution = OptionsConfiguration.ETextureResolution.Half;
			this.VSync = OptionsConfiguration.EVsync.DontSync;
			this.BloomOn = false;
			this.AtmosphericScattering = false;
		}
	}

	/// <summary>
	/// Clamps each public field that carries a HurtworldOptionRangeAttribute into that attribute's
	/// Min to Max range. For example, FoV set to 130 becomes 110, and MasterVolume set to -5
	/// becomes 0. Enum, bool and string fields have no range attribute, so they pass through
	/// untouched.
	/// </summary>
	public void ValidateOptions()
	{
		FieldInfo[] fields = typeof(OptionsConfiguration).GetFields();
		foreach (FieldInfo fieldInfo in fields)
		{
			// Every attribute on the field is checked, but only the range attribute leads to any
			// action; the other option attributes are skipped.
			IEnumerable<object> customAttributes = fieldInfo.GetCustomAttributes(true);
			using (IEnumerator<object> attributeEnumerator = customAttributes.GetEnumerator())
			{
				while (attributeEnumerator.MoveNext())
				{
					HurtworldOptionRangeAttribute hurtworldOptionRangeAttribute = attributeEnumerator.Current as HurtworldOptionRangeAttribute;
					if (hurtworldOptionRangeAttribute != null)
					{
						if (fieldInfo.FieldType == typeof(float))
						{
							// UseInt is not consulted here, so a float such as FoV 72.5 keeps its
							// fraction; FoV 65 becomes 70.
							fieldInfo.SetValue(this, Mathf.Clamp((float)fieldInfo.GetValue(this), hurtworldOptionRangeAttribute.Min, hurtworldOptionRangeAttribute.Max));
						}
						else if (fieldInfo.FieldType == typeof(int))
						{
							// Int values are clamped as floats and then truncated: MaxQueuedFrames
							// 5 is clamped to 3.0 and stored as 3.
							fieldInfo.SetValue(this, (int)Mathf.Clamp((float)((int)fieldInfo.GetValue(this)), hurtworldOptionRangeAttribute.Min, hurtworldOptionRangeAttribute.Max));
						}
						else
						{
							// A range attribute on any other field type only logs this warning,
							// and the value is kept as it is.
							Debug.LogWarning(string.Format("OptionsConfiguration has not implemented clamping for field {0} of type {1}", fieldInfo.Name, fieldInfo.FieldType));
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// While true, PropagatePotato overwrites the performance-related fields below with their
	/// low-cost values.
	/// </summary>
	[HurtworldOption(EOptionsMenuTab.Graphics, "UI/Options/Graphics/Effects", "UI/Options/Graphics/PotatoMode")]
	public bool PotatoMode;

	[HurtworldOptionDisplayIndex(EOptionsMenuTab.Graphics, "UI/Options/Graphics/Resolution", "UI/Options/Graphics/Display Number")]
	public int DisplayIndex;

	/// <summary>
	/// Fields with no initializer start at their type's default, so VSync starts as DontSync,
	/// TextureResolution as Full, AnimationQuality as High and RenderingPath as Deferred.
	/// </summary>
	[HurtworldOptionEnum(EOptionsMenuTab.Graphics, "UI/Options/Graphics/Resolution", "UI/Options/Graphics/Refresh Rate", true)]
	public OptionsConfiguration.EVsync VSync;

	[HurtworldOptionEnum(EOptionsMenuTab.Graphics, "UI/Options/Graphics/Performance", "UI/Options/Graphics/Texture Resolution", true)]
	public OptionsConfiguration.ETextureResolution TextureResolution;

	[HurtworldOptionEnum(EOptionsMenuTab.Graphics, "UI/Options/Graphics/Performance", "UI/Options/Graphics/AnimationQuality", true)]
	public OptionsConfiguration.EAnimationQuality AnimationQuality;

	[HurtworldOptionEnum(EOptionsMenuTab.Graphics, "UI/Options/Graphics/Performance", "UI/Options/Graphics/RenderingPath", true)]
	public OptionsConfiguration.ERenderPath RenderingPath;

	/// <summary>
	/// Starts at 0; ValidateOptions keeps it between 0 and 3, and PropagatePotato sets it to 2.
	/// </summary>
	[HurtworldOptionRange(EOptionsMenuTab.Graphics, "UI/Options/Graphics/Performance", "UI/Options/Graphics/Maximum GPU Queue", 0f, 3f, true)]
	public int MaxQueuedFrames;

	[HurtworldOption(EOptionsMenuTab.Graphics, "Graphics/UI", "UI/Options/Graphics/Pixel Perfect Interface")]
	public bool PixelPerfectCanvas;

	[HurtworldOption(EOptionsMenuTab.Graphics, "Graphics/UI", "UI/Options/Graphics/Hide Minimap")]
	public bool HideMinimap;

	[HurtworldOption(EOptionsMenuTab.Controls, "Graphics/UI", "UI/Options/Controls/Invert Helicopter Pitch")]
	public bool InvertHelicopterPitch;

	[HurtworldOption(EOptionsMenuTab.Controls, "Graphics/UI", "UI/Options/Controls/Toggle Sights")]
	public bool ToggleSights;

	[HurtworldOption(EOptionsMenuTab.Graphics, "Graphics/UI", "UI/Options/Graphics/Low RAM Mode")]
	public bool LowRamMode = false;

	[HurtworldOption(EOptionsMenuTab.Sound, "", "UI/Options/Audio/Enable Chat Sounds")]
	public bool EnableChatSounds = false;

	[HurtworldOption(EOptionsMenuTab.Graphics, "UI/Options/Graphics/Effects", "UI/Options/Graphics/SSAO")]
	public bool SSAOOn = true;

	[HurtworldOption(EOptionsMenuTab.Graphics, "UI/Options/Graphics/Effects", "UI/Options/Graphics/EyeAdaptation")]
	public bool EyeAdaptation = true;

	[HurtworldOption(EOptionsMenuTab.Graphics, "UI/Options/Graphics/Effects", "UI/Options/Graphics/Sun Rays")]
	public bool GodRaysOn = true;

	[HurtworldOption(EOptionsMenuTab.Graphics, "UI/Options/Graphics/Effects", "UI/Options/Graphics/Bloom")]
	public bool BloomOn = true;

	[HurtworldOption(EOptionsMenuTab.Graphics, "UI/Options/Graphics/Effects", "UI/Options/Graphics/Antialiasing")]
	public bool AntiAliasingOn = true;

	[HurtworldOption(EOptionsMenuTab.Graphics, "UI/Options/Graphics/Effects", "UI/Options/Graphics/Atmospheric Scattering")]
	public bool AtmosphericScattering = true;

	[HurtworldOption(EOptionsMenuTab.Graphics, "UI/Options/Graphics/Resolution", "UI/Options/Graphics/Fullscreen")]
	public bool Fullscreen = true;

	/// <summary>
	/// Starts at -1; it has no range attribute, so ValidateOptions never changes it.
	/// </summary>
	[HurtworldOptionResolution(EOptionsMenuTab.Graphics, "UI/Options/Graphics/Resolution", "UI/Options/Graphics/Resolution")]
	public int Resolution = -1;

	/// <summary>
	/// Starts at 80 and is clamped to the 70 to 110 range.
	/// </summary>
	[HurtworldOptionRange(EOptionsMenuTab.Graphics, "UI/Options/Graphics/Resolution", "UI/Options/Graphics/Field Of View", 70f, 110f, true)]
	public float FoV = 80f;

	[HurtworldOptionEnum(EOptionsMenuTab.Graphics, "UI/Options/Graphics/Resolution", "UI/Options/Graphics/Shadow Quality", true)]
	public OptionsConfiguration.EShadowQuality ShadowQuality = OptionsConfiguration.EShadowQuality.Medium;

	[HurtworldOptionEnum(EOptionsMenuTab.Graphics, "UI/Options/Graphics/Performance", "UI/Options/Graphics/Terrain Quality", true)]
	public OptionsConfiguration.ETerrainQuality TerrainQuality = OptionsConfiguration.ETerrainQuality.Medium;

	[HurtworldOption(EOptionsMenuTab.Graphics, "UI/Options/Graphics/Performance", "UI/Options/Graphics/Realtime Reflections")]
	public bool RealtimeReflectionProbes = true;

	/// <summary>
	/// A plain string with no bounds; only its tab, category and label come from the attribute.
	/// </summary>
	[HurtworldOptionLanguage(EOptionsMenuTab.Graphics, "UI/Options/Language", "UI/Options/Language")]
	public string CurrentLanguage = "English";

	/// <summary>
	/// All three volumes share the 0 to 100 range; the music volume starts at 40, the other two at
	/// 100.
	/// </summary>
	[HurtworldOptionRange(EOptionsMenuTab.Sound, "", "UI/Options/Audio/Master Volume", 0f, 100f, true)]
	public float MasterVolume = 100f;

	[HurtworldOptionRange(EOptionsMenuTab.Sound, "", "UI/Options/Audio/Voice Chat Volume", 0f, 100f, true)]
	public float VoiceChatVolume = 100f;

	[HurtworldOptionRange(EOptionsMenuTab.Sound, "", "UI/Options/Audio/Music Volume", 0f, 100f, true)]
	public float MusicVolumeAlt = 40f;

	/// <summary>
	/// Values are numbered from 0 in the order listed, so High is 0 and Off is 3.
	/// </summary>
	public enum EShadowQuality
	{
		[ExplicitLocalizationKey("UI/Options/High")]
		High,
		[ExplicitLocalizationKey("UI/Options/Medium")]
		Medium,
		[ExplicitLocalizationKey("UI/Options/Low")]
		Low,
		[ExplicitLocalizationKey("UI/Options/Off")]
		Off
	}

	public enum ETerrainQuality
	{
		[ExplicitLocalizationKey("UI/Options/High")]
		High,
		[ExplicitLocalizationKey("UI/Options/Medium")]
		Medium,
		[ExplicitLocalizationKey("UI/Options/Low")]
		Low
	}

	public enum EAnimationQuality
	{
		[ExplicitLocalizationKey("UI/Options/High")]
		High,
		[ExplicitLocalizationKey("UI/Options/Medium")]
		Medium,
		[ExplicitLocalizationKey("UI/Options/Low")]
		Low
	}

	/// <summary>
	/// Given explicit values of 0 and 1, unlike the other enums here, which number implicitly from
	/// 0.
	/// </summary>
	public enum ERenderPath
	{
		[ExplicitLocalizationKey("UI/Options/Graphics/Deferred")]
		Deferred = 0,
		[ExplicitLocalizationKey("UI/Options/Graphics/Forward")]
		Forward = 1
	}

	public enum EVsync
	{
		[ExplicitLocalizationKey("UI/Options/Graphics/Don't Sync")]
		DontSync,
		[ExplicitLocalizationKey("UI/Options/Graphics/Every Frame")]
		EveryFrame,
		[ExplicitLocalizationKey("UI/Options/Graphics/Every Second Frame")]
		EverySecondFrame
	}

	public enum ETextureResolution
	{
		[ExplicitLocalizationKey("UI/Options/Graphics/Full")]
		Full,
		[ExplicitLocalizationKey("UI/Options/Graphics/Half")]
		Half
	}
}
