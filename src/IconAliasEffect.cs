/*
 * Full-screen effect that blits each opaque-pass frame through a material built from Shader, or
 * copies it unchanged when Shader is null; disabled where image effects are unsupported.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class IconAliasEffect : MonoBehaviour {
	public Shader Shader;

	private Material __material;

	private Material Material
	{
		get
		{
			// Built on first use; OnDisable destroys it, so rendering after re-enabling builds a
			// new one.
			if (__material == null)
			{
				__material = new Material(Shader)
				{
					hideFlags = HideFlags.HideAndDontSave
				};
			}
			return __material;
		}
	}

	private void Start()
	{
		if (!SystemInfo.supportsImageEffects)
		{
			enabled = false;
			return;
		}
	}

	[ImageEffectOpaque]
	private void OnRenderImage(RenderTexture sourceTexture, RenderTexture destTexture)
	{
		if (Shader != null)
		{
			Graphics.Blit(sourceTexture, destTexture, Material);
		}
		else
		{
			Graphics.Blit(sourceTexture, destTexture);
		}
	}

	private void OnDisable()
	{
		if (__material)
		{
			DestroyImmediate(__material);
		}
	}
}
