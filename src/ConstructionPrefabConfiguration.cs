/*
 * Empty ScriptableObject asset type marked with the SDKScript attribute.
 */
using UnityEngine;

[SDKScript]
public class ConstructionPrefabConfiguration : ScriptableObject
{
}
