/*
 * A glow that also feeds a distortion texture and _Params (direction x, direction y, speed, 0) to
 * the material before running the inherited glow passes.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Assets/Icon Effects/Distortion Glow")]
public class IconEffectDistortionGlow : IconEffectGlow
{
    public Texture DistortionTexture;
    public Vector2 Direction = new Vector2(1, 1);
    public float Speed = 1;

    public override RenderTexture Blit(RenderTexture source, RenderTexture destination)
    {
        Material.SetTexture("_Distortion", DistortionTexture);
        Material.SetVector("_Params", new Vector4(Direction.x, Direction.y, Speed, 0));
        return base.Blit(source, destination);
    }
}
