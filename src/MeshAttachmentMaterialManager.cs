/*
 * Groups skinned attachment configurations by the material settings they need, so that all
 * configurations whose keys compare equal share one material. The calls run in this order:
 * RegisterForMaterials for each configuration, then BuildMaterials once to create one material per
 * key, then RunDispatch to hand each material to every configuration listed under its key. Cleanup
 * resets both static tables so the cycle can start again. Calling BuildMaterials a second time
 * without Cleanup throws, because Dictionary.Add rejects a key that is already present.
 */
using System.Collections.Generic;
using UnityEngine;

public class MeshAttachmentMaterialManager
{
    /// <summary>
    /// Maps each key to the configurations waiting for that material. A configuration with several
    /// color masks appears in several of these lists.
    /// </summary>
    private static Dictionary<UberMaterialKey, List<SkinnedMeshAttachmentConfiguration>> _deliveryLookup =
        new Dictionary<UberMaterialKey, List<SkinnedMeshAttachmentConfiguration>>();

    /// <summary>
    /// Filled only by BuildMaterials. RunDispatch skips any key that is missing here.
    /// </summary>
    private static Dictionary<UberMaterialKey, Material> _materialLookup =
        new Dictionary<UberMaterialKey, Material>();


    public static void RegisterForMaterials(SkinnedMeshAttachmentConfiguration smac)
    {
        // A configuration with an override material registers no key, so RunDispatch never gives
        // it a material.
        if (smac.OverrideMaterial != null)
        {
            //allow us to arbitrarily override the entire material if needed
            return;
        }

        // The key copies every setting that KeyToMaterial reads. Only the first custom color mask
        // goes into this base key, and the mask is null when the list is null or empty.
        UberMaterialKey key = new UberMaterialKey
        {
            Albedo = smac.Albedo,
            Specular = smac.Specular,
            Normal = smac.Normal,
            ColorMask = smac.CustomColorMasks != null && smac.CustomColorMasks.Count > 0
                ? smac.CustomColorMasks[0]
                : null,
            Occlusion = smac.Occlusion,
            UseEmission = smac.UseEmission,
            EmissionMap = smac.EmissionMap,
            EmissionColor = smac.EmissionColor,
            DrawBackfaces = smac.DrawBackfaces,
            UseGPUInstancing = smac.UseGPUInstancing,
            SaturateColors = smac.SaturateColors,
            OcclusionStrength = smac.OcclusionStrength,
            AlphaCutoff = smac.AlphaCutoff,
        };

        List<SkinnedMeshAttachmentConfiguration> smacList;
        if (!_deliveryLookup.TryGetValue(key, out smacList))
        {
            smacList = new List<SkinnedMeshAttachmentConfiguration>();
            _deliveryLookup.Add(key, smacList);
        }

        smacList.Add(smac);


        if (smac.CustomColorMasks != null)
        {
            // Starts at 1 because mask 0 is already in the base key. For example, with three masks
            // the configuration is listed under the base key plus two copies that differ only in
            // ColorMask, so it receives three AddMaterial calls.
            for (int i = 1; i < smac.CustomColorMasks.Count; i++)
            {
                // Builds a separate key from the base values, so that only ColorMask changes for
                // this entry.
                UberMaterialKey maskKey = new UberMaterialKey(key);
                maskKey.ColorMask = smac.CustomColorMasks[i];
                if (!_deliveryLookup.TryGetValue(maskKey, out smacList))
                {
                    smacList = new List<SkinnedMeshAttachmentConfiguration>();
                    _deliveryLookup.Add(maskKey, smacList);
                }

                smacList.Add(smac);
            }
        }
    }

    /// <summary>
    /// Adds one material per registered key, so it must run once per Cleanup.
    /// </summary>
    public static void BuildMaterials()
    {
        foreach (var v in _deliveryLookup)
        {
            Material m = KeyToMaterial(v.Key);
            _materialLookup.Add(v.Key, m);
        }
    }

    public static Material KeyToMaterial(UberMaterialKey key)
    {
        // The backface flag picks which of the two shaders to use. The other key fields then
        // become keywords, the instancing flag and shader properties.
        Material m = new Material(key.DrawBackfaces
            ? RuntimeAssetManager.Instance.UberWithBackface
            : RuntimeAssetManager.Instance.UberShader);
        if (key.UseGPUInstancing)
        {
            m.enableInstancing = true;
        }

        if (key.SaturateColors)
        {
            m.EnableKeyword("SATURATE");
        }

        if (key.UseEmission)
        {
            m.EnableKeyword("EMISSION");
        }

        m.SetTexture("_MainTex", key.Albedo);
        m.SetTexture("_SpecMap", key.Specular);
        m.SetTexture("_BumpMap", key.Normal);
        m.SetTexture("_Occlusion", key.Occlusion);

        m.SetTexture("_EmissionMap", key.EmissionMap);
        m.SetColor("_EmissionColor", key.EmissionColor);

        m.SetFloat("_OcclusionStrength", key.OcclusionStrength);
        m.SetFloat("_Cutoff", key.AlphaCutoff);

        // For the extra keys built per color mask, this texture is the only property that differs
        // from the base material.
        m.SetTexture("_HSBMask", key.ColorMask);

        return m;
    }

    /// <summary>
    /// A configuration listed under several keys receives one material per key.
    /// </summary>
    public static void RunDispatch()
    {
        foreach (var v in _deliveryLookup)
        {
            Material m;

            if (_materialLookup.TryGetValue(v.Key, out m))
            {
                List<SkinnedMeshAttachmentConfiguration> listRef = v.Value;
                for (int i = 0; i < listRef.Count; i++)
                {
                    SkinnedMeshAttachmentConfiguration s = listRef[i];
                    s.AddMaterial(m);
                }
            }
        }
    }

    public static void Cleanup()
    {
        _deliveryLookup.Clear();
        _materialLookup.Clear();

        _deliveryLookup = new Dictionary<UberMaterialKey, List<SkinnedMeshAttachmentConfiguration>>();
        _materialLookup = new Dictionary<UberMaterialKey, Material>();
    }
}
