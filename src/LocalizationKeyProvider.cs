/*
 * Exposes the inspector-set Key string as this INameKeyProvider's NameKey.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[SDKScript]
public class LocalizationKeyProvider : MonoBehaviour, INameKeyProvider
{
	[LocalizationKey]
	public string Key;

	public string NameKey { get { return Key; } }
}
