/*
 * Keeps a weight per object in a dictionary, with each change made under a lock on that
 * dictionary; Recalculate is an empty hook here.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Skybox stack, mainly used for TOD currently, otherwise it's useless.
/// </summary>
[SDKScript(Full = true)]
public abstract class SkyboxStackBase<T> {
	
	protected Dictionary<T, float> Stack = new Dictionary<T, float>();
	
	public virtual void Recalculate() {
		
	}
	
	public void AddToStack(T obj, float weight) {
		lock (Stack) {
			
			if (Stack.ContainsKey(obj)) {
				// Weights for the same key add up: adding 0.3 and then 0.5 leaves 0.8.
				Stack[obj] += weight;
				return;
			}
			
			Stack[obj] = weight;
		}
	}
	
	public void RemoveFromStack(T obj) {
		lock (Stack) {
			// Drops the entry whatever its accumulated weight.
			Stack.Remove(obj);
		}
	}

	public virtual void ClearStack() {
		lock (Stack) {
			Stack.Clear();
		}
	}
}
