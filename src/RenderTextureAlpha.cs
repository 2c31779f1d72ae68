/*
 * Copies every rendered frame to the output through the base class's material.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class RenderTextureAlpha : ImageEffectBase
{
	private void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
		Graphics.Blit(source, destination, material);
	}
}
