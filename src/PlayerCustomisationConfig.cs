/*
 * Asset for one selectable customisation: localized display name, character, base mesh defaults,
 * and the hair and facial mesh choices.
 */
using UnityEngine;

[SDKScript]
[CreateAssetMenu(fileName = "PlayerCustomisationConfig", menuName = "Player/Customisation Config")]
public class PlayerCustomisationConfig : ScriptableObject
{
    [LocalizationKey]
    public string DisplayName;

    public Character Character;

    public MeshAttachmentDefaults BaseMesh;

    public SkinnedMeshAttachmentConfiguration[] HairOptions;
    public SkinnedMeshAttachmentConfiguration[] FacialOptions;

}
