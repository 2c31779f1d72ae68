/*
 * Base for icon effects stored as assets. Initialise builds a material from the Shader, and Blit
 * passes the source texture, both sizes and the shader to that material before drawing the source
 * into the destination. Subclasses set their own material properties and then call the base Blit.
 * Priority orders effects inside HurtRawImage and FPS sets how often it redraws them.
 */
using UnityEngine;

[SDKScript]
public abstract class IconEffectBase : HurtDataBaseScriptableObject, IIconEffect
{
    public Shader Shader;
    public int Priority;
    public float FPS;

    protected Material Material;
    /// <summary>
    /// This flag and the material live on the asset, so every image using the same asset shares a
    /// single material.
    /// </summary>
    bool _initialised;

    public void Initialise()
    {
        if (_initialised)
        {
            return;
        }

        _initialised = true;

        if (Shader == null)
        {
            Debug.LogError("No Shader specified for " + name);
        }

        Material = new Material(Shader);
        InitialiseBase();
    }

    protected abstract void InitialiseBase();

    public int GetPriority()
    {
        return Priority;
    }

    public float GetFPS()
    {
        return FPS;
    }

    public virtual RenderTexture Blit(RenderTexture source, RenderTexture destination)
    {
        Material.SetTexture("_MainTex", source);
        // Packs source width and height followed by destination width and height, such as (128,
        // 128, 128, 128) for equal buffers.
        Material.SetVector("_SizeParams", new Vector4(source.width, source.height, destination.width, destination.height));
        Material.shader = this.Shader;
        Graphics.Blit(source, destination, Material);
        return destination;
    }
}
