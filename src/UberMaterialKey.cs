/*
 * Gathers the textures, flags and values of one material setup into a key with value equality: the
 * copy constructor duplicates the fields, GetHashCode mixes them, and Equals compares them.
 */
using UnityEngine;

public class UberMaterialKey
{
	/// <summary>
	/// Texture references are shared with the clone rather than duplicated; Color, the bools and
	/// the floats are copied as values.
	/// </summary>
	public UberMaterialKey(UberMaterialKey clone)
	{
		this.Albedo = clone.Albedo;
		this.Specular = clone.Specular;
		this.Normal = clone.Normal;
		this.ColorMask = clone.ColorMask;
		this.Occlusion = clone.Occlusion;
		this.UseEmission = clone.UseEmission;
		this.EmissionMap = clone.EmissionMap;
		this.EmissionColor = clone.EmissionColor;
		this.DrawBackfaces = clone.DrawBackfaces;
		this.UseGPUInstancing = clone.UseGPUInstancing;
		this.SaturateColors = clone.SaturateColors;
		this.OcclusionStrength = clone.OcclusionStrength;
		this.AlphaCutoff = clone.AlphaCutoff;
	}

	public UberMaterialKey()
	{
	}

	/// <summary>
	/// Each step multiplies the running hash by 397 and XORs in the next field, wrapping on
	/// overflow; null textures add 0. Starting from 0, the first step leaves just the Albedo hash.
	/// Emission map and color add 0 unless UseEmission is set, so they change the hash only when
	/// emission is used.
	/// </summary>
	public override int GetHashCode()
	{
		int hash = 0;
		int multiplier = 397;
		hash = (hash * multiplier ^ ((this.Albedo != null) ? this.Albedo.GetHashCode() : 0));
		hash = (hash * multiplier ^ ((this.Specular != null) ? this.Specular.GetHashCode() : 0));
		hash = (hash * multiplier ^ ((this.Normal != null) ? this.Normal.GetHashCode() : 0));
		hash = (hash * multiplier ^ ((this.ColorMask != null) ? this.ColorMask.GetHashCode() : 0));
		hash = (hash * multiplier ^ ((this.Occlusion != null) ? this.Occlusion.GetHashCode() : 0));
		hash = (hash * multiplier ^ this.UseEmission.GetHashCode());
		hash = (hash * multiplier ^ ((this.UseEmission && this.EmissionMap != null) ? this.EmissionMap.GetHashCode() : 0));
		hash = (hash * multiplier ^ (this.UseEmission ? this.EmissionColor.GetHashCode() : 0));
		hash = (hash * multiplier ^ this.DrawBackfaces.GetHashCode());
		hash = (hash * multiplier ^ this.UseGPUInstancing.GetHashCode());
		hash = (hash * multiplier ^ this.SaturateColors.GetHashCode());
		hash = (hash * multiplier ^ this.OcclusionStrength.GetHashCode());
		return hash * multiplier ^ this.AlphaCutoff.GetHashCode();
	}

	public override bool Equals(object obj)
	{
		UberMaterialKey other = obj as UberMaterialKey;
		// Textures compare with Unity's object equality; the two floats use Mathf.Approximately,
		// so tiny float differences still count as equal.
		return other != null && (!(this.Albedo != other.Albedo) && !(this.Specular != other.Specular) && !(this.Normal != other.Normal) && !(this.ColorMask != other.ColorMask) && !(this.Occlusion != other.Occlusion) && this.UseEmission == other.UseEmission && !(this.EmissionMap != other.EmissionMap) && !(this.EmissionColor != other.EmissionColor) && this.DrawBackfaces == other.DrawBackfaces && this.UseGPUInstancing == other.UseGPUInstancing && this.SaturateColors == other.SaturateColors && Mathf.Approximately(this.OcclusionStrength, other.OcclusionStrength)) && Mathf.Approximately(this.AlphaCutoff, other.AlphaCutoff);
	}

	public float OcclusionStrength = 1f;

	public float AlphaCutoff = 0.5f;

	public Texture2D Albedo;

	public Texture2D Specular;

	public Texture2D Normal;

	public Texture2D ColorMask;

	public Texture2D Occlusion;

	public bool UseEmission;

	public Texture2D EmissionMap;

	/// <summary>
	/// The inspector picker hides alpha and allows HDR values.
	/// </summary>
	[ColorUsage(false, true, 0f, 8f, 0.125f, 3f)]
	public Color EmissionColor;

	public bool DrawBackfaces;

	public bool UseGPUInstancing;

	public bool SaturateColors;
}
