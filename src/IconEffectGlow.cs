/*
 * Runs the glow shader Iterations times, with each pass reading the previous pass's output. Every
 * pass after the first draws into a new temporary texture, and the result of the last pass is
 * returned.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Items/Item Display/Icon Effects/Glow")]
public class IconEffectGlow : IconEffectBase
{
    public float Size = 5;
    public int Iterations = 5;
    public Color Color = Color.white;

    protected override void InitialiseBase()
    {
    }

    public override RenderTexture Blit(RenderTexture source, RenderTexture destination)
    {
        Material.SetColor("_Color", Color);
        Material.SetFloat("_Size", Size);
        Material.shader = this.Shader;

        // Trace with 3 iterations: pass 0 draws the input into the buffer, pass 1 draws the buffer
        // into T1, and pass 2 draws T1 into T2, releases T1 and returns T2. With 0 iterations the
        // destination comes back undrawn.
        for (int i = 0; i < Iterations; i++)
        {
            Material.SetTexture("_MainTex", source);
            Graphics.Blit(source, destination, Material);

            // Starting at pass 2 spares the caller's input and the caller's buffer, which
            // HurtRawImage handles itself.
            if (i > 1)
            {
                RenderTexture.ReleaseTemporary(source);
            }

            source = destination;

            if (i < (Iterations - 1))
            {
                destination = RenderTexture.GetTemporary(source.width, source.height, source.depth, source.format);
            }
        }

        return destination;
    }
}
