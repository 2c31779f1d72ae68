/*
 * Serializable pair naming a target asset and the asset that replaces it.
 */
using UnityEngine;

[System.Serializable]
public class ModAssetOverride
{
    public Object Target;

    public Object Replacement;
}
