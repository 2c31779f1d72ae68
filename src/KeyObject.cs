/*
 * Asset holding one localization key, creatable from the asset menu.
 */
using UnityEngine;

[SDKScript]
[HurtDBPublish]
[CreateAssetMenu(menuName = "Assets/KeyObject")]
public class KeyObject : ScriptableObject
{
    [LocalizationKey]
    public string NameKey;
}
