/*
 * Static registry of sprites and textures keyed by asset name, where a later add with the same
 * name replaces the earlier one. Initialize subscribes Clear to game reset and loads the default
 * folders, kept across resets. Entries added with unloadOnReset are unloaded and dropped when the
 * game resets.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public static class SpriteResourceLoader
{
    public static readonly string[] SpriteResourcePaths = new[] { "ItemIcons", "StatBar", "InteractionVerbs", "Emotes" };

    private static Dictionary<string, ResourceSpriteData> _sprites = new Dictionary<string, ResourceSpriteData>();
    private static Dictionary<string, ResourceTextureData> _textures = new Dictionary<string, ResourceTextureData>();

    //delegates
    static Action _boundClear;

    public static void Initialize()
    {
        // The delegate is created once and cached, so every subscription uses the same instance.
        Singleton<GameManager>.Instance.OnGameReset += _boundClear ?? (_boundClear = Clear);
        LoadDefaultAssets();
    }

    private static void Clear()
    {
        ClearSprites();
        ClearTextures();
    }

    static void ClearSprites()
    {
        // Keys are gathered first and removed after the loop, because removing from a Dictionary
        // while enumerating it throws.
        var enumerator = _sprites.GetEnumerator();
        var keysToRemove = new List<string>();
        while (enumerator.MoveNext())
        {
            var spriteData = enumerator.Current.Value;

            if (spriteData.UnloadOnReset)
            {
                Resources.UnloadAsset(enumerator.Current.Value.Sprite);
                keysToRemove.Add(enumerator.Current.Key);
            }
        }
        for (int i = 0; i < keysToRemove.Count; i++)
        {
            _sprites.Remove(keysToRemove[i]);
        }            
    }

    private static void ClearTextures()
    {
        var enumerator = _textures.GetEnumerator();
        var keysToRemove = new List<string>();
        while (enumerator.MoveNext())
        {
            var textureData = enumerator.Current.Value;
            if (textureData.UnloadOnReset)
            {
                Resources.UnloadAsset(enumerator.Current.Value.Texture);
                keysToRemove.Add(enumerator.Current.Key);
            }
        }
        for (int i = 0; i < keysToRemove.Count; i++)
        {
            _textures.Remove(keysToRemove[i]);
        }
    }

    public static void LoadDefaultAssets()
    {
        for (int i = 0; i < SpriteResourcePaths.Length; i++)
        {
            AddSprites(Resources.LoadAll<Sprite>(SpriteResourcePaths[i]  + "/"), false);
        }
    }

    public static void AddSprites(IEnumerable<Sprite> sprites, bool unloadOnReset)
    {
        // Headless builds store nothing, so lookups there return null.
        if (Singleton<GameManager>.Instance.HeadlessBuild)
        {
            return;
        }

        var e = sprites.GetEnumerator();
        while (e.MoveNext())
        {
            var sprite = e.Current;
            if (sprite == null)
            {
                Debug.LogWarning("Null sprite in asset bundle");
                continue;
            }

            _sprites[sprite.name] = new ResourceSpriteData(sprite, unloadOnReset);
        }
    }

    public static void AddTextures(IEnumerable<Texture> textures, bool unloadOnReset)
    {
        if (Singleton<GameManager>.Instance.HeadlessBuild)
        {
            return;
        }

        var e = textures.GetEnumerator();
        while (e.MoveNext())
        {
            var texture = e.Current;
            if (texture == null)
            {
                Debug.LogError("Failed to load null sprite");
                continue;
            }

            _textures[texture.name] = new ResourceTextureData(texture, unloadOnReset);
        }
    }

    /// <summary>
    /// A missing name returns the sprite named "Unknown" if one is registered, or null when
    /// returnNull is set or "Unknown" is absent.
    /// </summary>
    public static Sprite GetSprite(string spriteName, bool returnNull = false)
    {
        ResourceSpriteData spriteData;
        if (!_sprites.TryGetValue(spriteName, out spriteData))
        {
            return returnNull ? null : (_sprites.ContainsKey("Unknown") ? _sprites["Unknown"].Sprite : null);
        }

        return spriteData.Sprite;
    }

    public static Texture GetTexture(string textureName)
    {
        if (!_textures.ContainsKey(textureName))
        {
            return null;
        }
        return _textures[textureName].Texture;
    }

    private struct ResourceSpriteData
    {
        public Sprite Sprite;
        public bool UnloadOnReset;

        public ResourceSpriteData(Sprite sprite, bool unloadOnReset = false)
        {
            Sprite = sprite;
            UnloadOnReset = unloadOnReset;
        }
    }

    private struct ResourceTextureData
    {
        public Texture Texture;
        public bool UnloadOnReset;

        public ResourceTextureData(Texture texture, bool unloadOnReset = false)
        {
            Texture = texture;
            UnloadOnReset = unloadOnReset;
        }
    }
}
