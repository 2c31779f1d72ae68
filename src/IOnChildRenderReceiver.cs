/*
 * Processes a MaterialPropertyBlock passed down for rendering.
 */
using UnityEngine;

[SDKScript]
public interface IOnChildRenderReceiver
{
	void ProcessBlock(MaterialPropertyBlock block);
}
