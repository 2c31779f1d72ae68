/*
 * Overlays one texture from a list of foreground frames, stepping through the whole list once
 * every Speed seconds of game time before drawing with the base shader blit.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Items/Item Display/Icon Effects/Animated Foreground")]
public class IconEffectAnimatedForeground : IconEffectBase
{
    public float Speed = 5;
    public List<Texture> Foreground = new List<Texture>();

    protected override void InitialiseBase()
    {
    }

    public override RenderTexture Blit(RenderTexture source, RenderTexture destination)
    {
        if (Foreground.IsNullOrEmpty())
        {
            // With no frames the input is returned unchanged, and HurtRawImage then releases the
            // buffer it supplied.
            return source;
        }

        float time = Time.time;
        // Example: Speed 5, four frames, Time.time 12 gives 12 % 5 = 2 and 2 / 5 = 0.4, so frame
        // floor(4 * 0.4) = 1 is used.
        float timeInFrame = (time % Speed) / Speed;
        int foregroundIndex = Mathf.FloorToInt((Foreground.Count * timeInFrame));
        this.Material.SetTexture("_Foreground", Foreground[foregroundIndex]);
        base.Blit(source, destination);
        return destination;
    }
}
