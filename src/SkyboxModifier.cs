/*
 * Generic base for skybox modifiers that pairs a SkyboxModifierType tag with a value; both Apply
 * overloads, with and without weight, do nothing unless overridden.
 */
using System;
using UnityEngine;

[SDKScript(Full = true)]
[Serializable]
public abstract class SkyboxModifier<T>: ISkyboxModifier {
	
	public SkyboxModifierType Type;
	public T Value;
	
	public virtual void Apply<TStack>(SkyboxStackBase<TStack> sky, float weight) {}
	public virtual void Apply<TStack>(SkyboxStackBase<TStack> sky) {}
	
}
