/*
 * Puts the Background texture into the shader's _Background slot, then draws the source into the
 * destination with the base blit.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Items/Item Display/Icon Effects/Background")]
public class IconEffectBackground : IconEffectBase
{
    public Texture Background;

    protected override void InitialiseBase()
    {
    }

    public override RenderTexture Blit(RenderTexture source, RenderTexture destination)
    {
        Material.SetTexture("_Background", Background);
        return base.Blit(source, destination);
    }
}
