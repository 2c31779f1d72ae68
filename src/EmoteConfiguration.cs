/*
 * Data asset for one emote: its animation index, entry, exit and self-end timing, and whether it
 * locks movement, forces crouch or forces third person. On headless builds it destroys its sprite
 * after proxy resolution.
 */
using ParadoxNotion.Design;
using UnityEngine;

[SDKScript]
[CreateAssetMenu(menuName = "Assets/Player/Emote")]
public class EmoteConfiguration : HurtDataBaseScriptableObject, IPostProxyResolutionCallback
{
    /// <summary>
    /// The server's Timer must reach this many seconds before EndEmoteServer will cancel an emote.
    /// </summary>
    public const float MinimumCancelWait = 0.2f;

    public Sprite Sprite;
    [LocalizationKey]
    public string NameKey;
    public bool DisablesMovement;
    public bool Crouch;

    public float EntryTime;
    public float ExitTime;
    public bool ForcesThirdPerson = true;

    public bool CancellableEarly = true;

    public bool EndSelf;
    /// <summary>
    /// Duration is used only when EndSelf is set. It is the time after the start at which the
    /// server ends the emote.
    /// </summary>
    [ShowIf("EndSelf", true)]
    public float Duration;

    public int AnimationIndex;

    public void OnPostProxyResolution()
    {
        if (Singleton<GameManager>.Instance.HeadlessBuild)
        {
            Sprite.TryDestroyImmediate();
        }
    }
}
