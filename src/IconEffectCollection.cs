/*
 * Picks one icon effect for a quality level, falling back to the next lower level whose slot is
 * filled, in the order Ultra, High, Medium, Low. Low has no fallback, and any other quality
 * returns null.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Assets/Icon Effects/Quality Collection")]
[SDKScript]
public class IconEffectCollection : ScriptableObject
{
    public IconEffectBase Ultra;
    public IconEffectBase High;
    public IconEffectBase Medium;
    public IconEffectBase Low;

    public IconEffectBase GetIconEffect(EIconQuality quality)
    {
        switch (quality)
        {
            case EIconQuality.Ultra:
                // The ?? operator tests plain C# null, so an assigned asset that has been
                // destroyed still counts as present.
                return Ultra ?? High ?? Medium ?? Low;
            case EIconQuality.High:
                return High ?? Medium ?? Low;
            case EIconQuality.Medium:
                return Medium ?? Low;
            case EIconQuality.Low:
                return Low;
            default:
                return null;
        }
    }
}
