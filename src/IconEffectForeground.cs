/*
 * Overlays a single foreground texture through _Foreground, scaled by _Scale, and then draws with
 * the base blit.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Items/Item Display/Icon Effects/Foreground")]
public class IconEffectForeground : IconEffectBase
{
    public Texture Foreground;
    public float Scale = 1;

    protected override void InitialiseBase()
    {
    }

    public override RenderTexture Blit(RenderTexture source, RenderTexture destination)
    {
        Material.SetTexture("_Foreground", Foreground);
        Material.SetFloat("_Scale", Scale);
        return base.Blit(source, destination);
    }
}
