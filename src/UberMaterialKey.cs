using UnityEngine;

public class UberMaterialKey
{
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
	/// Must agree with Equals. Emission map and colour are ignored when emission is off, so such
	/// keys hash alike. The floats are hashed exactly but compared with Mathf.Approximately, so
	/// near-equal keys can hash apart and miss a shared material.
	/// </summary>
	public override int GetHashCode()
	{
		int num = 0;
		int num2 = 397;
		num = (num * num2 ^ ((this.Albedo != null) ? this.Albedo.GetHashCode() : 0));
		num = (num * num2 ^ ((this.Specular != null) ? this.Specular.GetHashCode() : 0));
		num = (num * num2 ^ ((this.Normal != null) ? this.Normal.GetHashCode() : 0));
		num = (num * num2 ^ ((this.ColorMask != null) ? this.ColorMask.GetHashCode() : 0));
		num = (num * num2 ^ ((this.Occlusion != null) ? this.Occlusion.GetHashCode() : 0));
		num = (num * num2 ^ this.UseEmission.GetHashCode());
		num = (num * num2 ^ ((this.UseEmission && this.EmissionMap != null) ? this.EmissionMap.GetHashCode() : 0));
		num = (num * num2 ^ (this.UseEmission ? this.EmissionColor.GetHashCode() : 0));
		num = (num * num2 ^ this.DrawBackfaces.GetHashCode());
		num = (num * num2 ^ this.UseGPUInstancing.GetHashCode());
		num = (num * num2 ^ this.SaturateColors.GetHashCode());
		num = (num * num2 ^ this.OcclusionStrength.GetHashCode());
		return num * num2 ^ this.AlphaCutoff.GetHashCode();
	}

	public override bool Equals(object obj)
	{
		UberMaterialKey uberMaterialKey = obj as UberMaterialKey;
		// Unlike the hash, the emission map and colour are compared even when emission is off.
		return uberMaterialKey != null && (!(this.Albedo != uberMaterialKey.Albedo) && !(this.Specular != uberMaterialKey.Specular) && !(this.Normal != uberMaterialKey.Normal) && !(this.ColorMask != uberMaterialKey.ColorMask) && !(this.Occlusion != uberMaterialKey.Occlusion) && this.UseEmission == uberMaterialKey.UseEmission && !(this.EmissionMap != uberMaterialKey.EmissionMap) && !(this.EmissionColor != uberMaterialKey.EmissionColor) && this.DrawBackfaces == uberMaterialKey.DrawBackfaces && this.UseGPUInstancing == uberMaterialKey.UseGPUInstancing && this.SaturateColors == uberMaterialKey.SaturateColors && Mathf.Approximately(this.OcclusionStrength, uberMaterialKey.OcclusionStrength)) && Mathf.Approximately(this.AlphaCutoff, uberMaterialKey.AlphaCutoff);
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

	[ColorUsage(false, true, 0f, 8f, 0.125f, 3f)]
	public Color EmissionColor;

	public bool DrawBackfaces;

	public bool UseGPUInstancing;

	public bool SaturateColors;
}
