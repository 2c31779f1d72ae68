/*
 * Skybox that stacks weighted settings and modifiers, finalises for a frame, and exposes fog
 * distance and a stack count.
 */
using UnityEngine;

public interface ISkybox
{
	Vector2 FogDistance { get; }

	int StackCount { get; set; }

	void SetTime(float t);

	void ClearStack();

	void Stack(ISkyboxSettings settings, float weight);

	void AddModifier(ISkyboxModifier modifier, float weight);

	void FinaliseForFrame();

	void ForceUpdate();
}
