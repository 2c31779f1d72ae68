/*
 * A RawImage that shows an item render's texture, or its fallback, optionally run through a stack
 * of icon effects. SetSource chooses the render info and SetIconEffects initialises the effects
 * and sorts them by priority. Every frame Update calls RenderEffectStack, which chains the effects
 * through temporary render textures and keeps the final one in DestTexture. Redraws are throttled
 * to the fastest effect's FPS, and setting a source or effects resets the throttle so the next
 * frame redraws.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[SDKScript]
public class HurtRawImage : UnityEngine.UI.RawImage
{
    /// <summary>
    /// Static and shared by every image. SetEffectsForObject and SetEffectsForGameObject add to it
    /// without clearing; only ClearEffects empties it.
    /// </summary>
    static List<IIconEffect> _iconEffectBuffer = new List<IIconEffect>();

    ItemRenderManager.ItemRenderInfo _currentInfo;
    List<IIconEffect> _effects = new List<IIconEffect>();
    public RenderTexture DestTexture;
    /// <summary>
    /// RenderEffectStack does nothing before this time; float.MinValue forces the next call to
    /// draw, and float.MaxValue stops redraws until the value is reset.
    /// </summary>
    float _nextUpdateTime;

    Texture Fallback { get { return _currentInfo == null ? null : _currentInfo.Fallback; } }
    RenderTexture SourceTexture { get { return _currentInfo == null ? null : _currentInfo.Texture; } }

    public void SetSource(ItemRenderManager.ItemRenderInfo source = null)
    {
        // Compared by reference, so passing the same info again leaves the texture and the
        // throttle untouched.
        if (_currentInfo == source)
        {
            return;
        }

        _currentInfo = source;
        _nextUpdateTime = float.MinValue;

        if (source != null)
        {
            // The live texture is preferred and the fallback is used only when it is null; the
            // image is disabled when neither exists.
            texture = source.Texture ?? source.Fallback;
        }
        else
        {
            texture = null;
        }

        enabled = texture != null;
    }

    public void RenderEffectStack()
    {
        // With no live source or no effects, the source or fallback is shown directly and nothing
        // is throttled.
        if (SourceTexture == null || _effects.IsNullOrEmpty())
        {
            texture = SourceTexture ?? Fallback;
            enabled = texture != null;
            return;
        }

        float currentTime = Time.time;

        if (currentTime < _nextUpdateTime)
        {
            return;
        }

        // Each effect draws current into a fresh temporary buffer and returns its result, which
        // may be the buffer, its input or another texture. Example: with two effects that both
        // return their buffer, the first writes A, the second writes B, A is released and B
        // becomes DestTexture.
        RenderTexture current = SourceTexture, newTexture = null;
        for (int i = 0; i < _effects.Count; i++)
        {
            // Releases the previous frame's output only on the first pass, because DestTexture is
            // set to null here; the source texture is never released.
            if (DestTexture != null && DestTexture != SourceTexture)
            {
                RenderTexture.ReleaseTemporary(DestTexture);
                DestTexture = null;
            }

            RenderTexture buffer = RenderTexture.GetTemporary(current.width, current.height, current.depth, current.format);
            newTexture = _effects[i].Blit(current, buffer);

            // The effect returned something other than the buffer (for example its unchanged
            // input), so the buffer is unused and goes back to the pool.
            if (newTexture != buffer)
            {
                RenderTexture.ReleaseTemporary(buffer);
            }

            // Intermediate results are freed once the next effect has consumed them, but the
            // source and the result just produced are kept.
            if (current != SourceTexture && current != newTexture)
            {
                RenderTexture.ReleaseTemporary(current);
            }
            current = newTexture;
        }

        if (newTexture != null)
        {
            DestTexture = newTexture;
            this.texture = DestTexture;
        }

        enabled = texture != null;

        // Redraw rate is the highest FPS of any effect: with effects at 10 and 30 FPS the next
        // draw is 1/30 s later. If every FPS is zero, the stack is drawn once and waits for
        // SetSource or SetIconEffects.
        float maxFPS = 0;

        for (int i = 0; i < _effects.Count; i++)
        {
            float effectFPS = _effects[i].GetFPS();

            if (effectFPS > maxFPS)
            {
                maxFPS = effectFPS;
            }
        }

        if (Mathf.Approximately(maxFPS, 0))
        {
            _nextUpdateTime = float.MaxValue;
        }
        else
        {
            _nextUpdateTime = currentTime + (1f / maxFPS);
        }
    }

    public void Update()
    {
        this.RenderEffectStack();
    }

    public void ClearEffects()
    {
        _iconEffectBuffer.Clear();
    }

    public void SetEffectsForObject(IItemComponentObject obj, HurtUIBuilder builder)
    {
        if (obj != null && builder != null)
        {
            builder.GetEffectsForItem(obj, _iconEffectBuffer);
        }

        SetIconEffects<IIconEffect>(_iconEffectBuffer);
    }

    public void SetEffectsForGameObject(IItemComponentObject itemComponentObject, GameObject obj, HurtUIBuilder builder)
    {
        var iconEffects = obj.GetComponents<IObjectComponentIconEffectProvider>();

        foreach (IObjectComponentIconEffectProvider item in iconEffects)
        {
            item.GetEffects(itemComponentObject, _iconEffectBuffer);
        }

        SetIconEffects<IIconEffect>(_iconEffectBuffer);
    }

    /// <summary>
    /// Null entries are skipped and each kept effect is initialised before being added. The list is
    /// sorted by ascending priority, so lower priorities draw first; List.Sort is unstable, so the
    /// order of equal priorities is not fixed.
    /// </summary>
    public void SetIconEffects<T>(List<T> effects)
        where T : IIconEffect
    {
        this._effects.Clear();

        if (effects == null)
        {
            return;
        }

        for (int i = 0; i < effects.Count; i++)
        {
            if (effects[i] == null)
            {
                continue;
            }

            effects[i].Initialise();
            this._effects.Add(effects[i]);
        }

        this._effects.Sort(delegate (IIconEffect iconEffect, IIconEffect effect)
        {
            return iconEffect.GetPriority().CompareTo(effect.GetPriority());
        });

        this._nextUpdateTime = float.MinValue;
    }

    int EffectPriorityComparer(IIconEffect iconEffect, IIconEffect effect)
    {
        return iconEffect.GetPriority().CompareTo(effect.GetPriority());
    }

    /// <summary>
    /// A null source always counts as compatible; otherwise the output must be a RenderTexture with
    /// the same width, height and format.
    /// </summary>
    public static bool IsCompatible(RenderTexture newSource, Texture currentOutputTexture)
    {
        if (newSource == null)
        {
            return true;
        }

        if (currentOutputTexture == null)
        {
            return false;
        }

        if (newSource.width != currentOutputTexture.width || newSource.height != currentOutputTexture.height)
        {
            return false;
        }

        RenderTexture currRenderTex = currentOutputTexture as RenderTexture;

        if (currRenderTex == null || newSource.format != currRenderTex.format)
        {
            return false;
        }

        return true;
    }
}
