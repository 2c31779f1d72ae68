/*
 * Asset describing a modifier with a display name key, description, icon, duration and a list of
 * entity effects.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[SDKScript(Full = true)]
public class CharacterModifier : ScriptableObject
{
	public string NameKey;

	public string Description;

	public Image Icon;

	public float Duration;

	public List<IEntityEffect> Effects;
}
