/*
 * Groups skinned mesh attachment configurations and selects one for a character. Both lookups scan
 * Configs in order and use the first entry whose IsCompatible accepts the character, so earlier
 * entries win. GetConfig returns null when none match.
 */
using UnityEngine;

[HurtDBPublish]
[SDKScript(Full = true)]
[CreateAssetMenu(fileName = "MeshAttachmentConfigGroup", menuName = "MeshAttachments/Mesh Attachment Config Group")]
public class MeshAttachmentConfigGroup : ScriptableObject
{
    public SkinnedMeshAttachmentConfiguration[] Configs;
    public EDefaultMeshTypes[] DisableDefaultTypes;

    /// <summary>
    /// True exactly when GetConfig would return a config.
    /// </summary>
    public bool IsCompatible(Character character)
    {
        for (var i = 0; i < Configs.Length; i++)
        {
            if (Configs[i].IsCompatible(character))
            {
                return true;
            }
        }
        return false;
    }

    public SkinnedMeshAttachmentConfiguration GetConfig(Character character)
    {
        for (var i = 0; i < Configs.Length; i++)
        {
            if (Configs[i].IsCompatible(character))
            {
                return Configs[i];
            }
        }
        return null;
    }

	
}
