/*
 * ScriptableObject asset bundling a Skeleton, an animator controller and an Avatar, with prebuild
 * hooks.
 */
using UnityEngine;

[SDKScript(Full = true)]
[HurtDBPublish]
[CreateAssetMenu(fileName = "Character", menuName = "MeshAttachments/Character")]
public class Character : HurtDataBaseScriptableObject, IPreBuildStep
{
    public Skeleton Skeleton;
    public RuntimeAnimatorController AnimatorController;
    public Avatar Avatar;

    /// <summary>
    /// Both build hooks are empty, so prebuilding changes nothing here.
    /// </summary>
    public void OnPrebuild() { }

    public void OnPostPrebuild() { }

}
