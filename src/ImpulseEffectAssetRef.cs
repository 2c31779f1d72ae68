using UnityEngine;

// Useful if we want to flag a ref to trigger another impulse collision
// Very similar to our assign node, but instead it just assigns using ScriptableObject refs

public class ImpulseEffectAssetRef : ImpulseEffect
{
    public ImpulseEffectAsset Asset;

    public override void Trigger(ImpulseEffectContext context)
    {
        if (Asset != null)
        {
            // An asset that refers to itself through a chain would recurse without end.
            Asset.Trigger(context);
        }
    }
}
