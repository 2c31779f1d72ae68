/*
 * Icon effect that blits from a source to a destination RenderTexture and returns a RenderTexture,
 * with a priority and a frame rate.
 */
using UnityEngine;

[SDKScript]
public interface IIconEffect
{
	RenderTexture Blit(RenderTexture source, RenderTexture destination);

	void Initialise();

	int GetPriority();

	float GetFPS();
}
