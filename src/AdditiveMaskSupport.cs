/*
 * Appends each texture in SupportedMasks to the CustomColorMasks list of every non-null target
 * configuration and to the SupportedMasks list of every non-null mask. It runs when
 * OnPostProxyResolution is called. Null entries are logged and skipped, and a missing list is
 * created before anything is appended to it.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "AdditiveMaskSupport", menuName = "MeshAttachments/Additive Mask Support")]
[HurtDBPublish]
[SDKScript]
public class AdditiveMaskSupport : ScriptableObject, IPostProxyResolutionCallback
{
    public SkinnedMeshAttachmentConfiguration[] TargetConfigs;
    public MeshAttachmentMask[]                 Masks;

    public Texture2D[]                          SupportedMasks;

    /// <summary>
    /// All three arrays must be assigned, since a null array throws when its Length is read. Lists
    /// are appended to, not replaced, so calling this twice puts each texture into each list twice.
    /// </summary>
    public void InjectSupport()
    {
        // Textures form the outer loop, so each list gets them in SupportedMasks order; with
        // textures A and B and one config, that config's list gains A and then B.
        for(int i = 0; i < SupportedMasks.Length; ++i)
        {
            for(int j = 0; j < TargetConfigs.Length; ++j)
            {
                if(TargetConfigs[j] == null)
                {
                    Debug.LogWarningFormat("{0} had null TargetConfig at index {1}", name, j);
                    continue;
                }

                if(TargetConfigs[j].CustomColorMasks == null)
                {
                    TargetConfigs[j].CustomColorMasks = new List<Texture2D>();
                }

                TargetConfigs[j].CustomColorMasks.Add(SupportedMasks[i]);
            }

            for(int j = 0; j < Masks.Length; ++j)
            {
                if(Masks[j] == null)
                {
                    Debug.LogWarningFormat("{0} had null Mask at index {1}", name, j);
                    continue;
                }

                if(Masks[j].SupportedMasks == null)
                {
                    Masks[j].SupportedMasks = new List<Texture2D>();
                }

                Masks[j].SupportedMasks.Add(SupportedMasks[i]);
            }
        }
    }

    /// <summary>
    /// Implements IPostProxyResolutionCallback by running the injection.
    /// </summary>
    public void OnPostProxyResolution()
    {
        InjectSupport();
    }
}
