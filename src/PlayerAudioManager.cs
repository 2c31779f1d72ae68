/*
 * Plays a player's sounds on clients. Update spots landings from the grounded flag, FootStep picks
 * steps by ground material, numbered reload sounds come from PlaySound, and effect or sound-group
 * sounds arrive through the FX, PF and PS RPCs. It needs an EntityReferenceCache on the same
 * object, with its RenderManager animation inputs.
 */
using UnityEngine;

public class PlayerAudioManager : HurtMonoBehavior
{
    public AudioSource FootstepSource;
    public AudioSource GunshotSource;
    public AudioSource ImpactSource;
    public AudioSource ReloadSource;
    private EntityReferenceCache _refCache;
    private bool _lastGrounded;
    /// <summary>
    /// The Time.time at which the grounded flag last went from true to false.
    /// </summary>
    private float _timeNotGrounded;
    private ICharacterControllerGrounded _controller;
    private float _lastEffectTime;

    private void Awake()
    {
        this._refCache = GetComponent<EntityReferenceCache>();
        // May be null, in which case FootStep falls back to dirt footsteps.
        this._controller = this.gameObject.GetComponentByInterface<ICharacterControllerGrounded>();
        this._lastEffectTime = 0f;
    }

    public void OnNetInstantiate()
    {
        this._timeNotGrounded = 0f;
        this._lastGrounded = false;
    }

    private void Update()
    {
        if (!uLink.Network.isServer)
        {
            float time = Time.time;
            if (this._lastGrounded && !this._refCache.RenderManager.AnimationInputs.IsGrounded)
            {
                this._timeNotGrounded = time;
            }
            // Lands only count after more than 0.2 s in the air. Leaving the ground at 10.0 and
            // landing at 10.15 is silent, while landing at 10.3 plays SoftFall at 0.2 volume.
            if (!this._lastGrounded && this._refCache.RenderManager.AnimationInputs.IsGrounded && ((time - this._timeNotGrounded) > 0.2f))
            {
                this.FootstepSource.PlayOneShot(Singleton<AudioClipManager>.Instance.GetRandomClipFromGroup(ESoundGroupType.SoftFall), 0.2f);
            }
            // Stored after both checks, so each check compares the previous frame with this one.
            this._lastGrounded = this._refCache.RenderManager.AnimationInputs.IsGrounded;
        }
    }

    public void FXEventClient(EPlayerEffectEvent code)
    {
        float time = Time.time;
        // Effects are limited to one per 0.5 s. Damaged plays nothing but still sets
        // _lastEffectTime, so it holds back a Hungry or WellFed sound for 0.5 s.
        if (time < (this._lastEffectTime + 0.5f))
        {
            return;
        }
        switch (code)
        {
            case EPlayerEffectEvent.Damaged:
                break;

            case EPlayerEffectEvent.Hungry:
                this.FootstepSource.PlayOneShot(Singleton<AudioClipManager>.Instance.GetRandomClipFromGroup(ESoundGroupType.PlayerHungry), 0.7f);
                break;

            case EPlayerEffectEvent.WellFed:
                this.FootstepSource.PlayOneShot(Singleton<AudioClipManager>.Instance.GetRandomClipFromGroup(ESoundGroupType.PlayerWellFed), 0.7f);
                break;
        }
        this._lastEffectTime = Time.time;
    }

    [uLink.RPC]
    public void FX(byte code)
    {
        if (!uLink.Network.isServer)
        {
            EPlayerEffectEvent type = (EPlayerEffectEvent)code;
            this.FXEventClient(type);
        }
    }

    public void PlayGroupRandom(ESoundGroupType group, float volumeScale = 1f)
    {
        if (!uLink.Network.isServer)
        {
            this.GunshotSource.PlayOneShot(Singleton<AudioClipManager>.Instance.GetRandomClipFromGroup(group));
        }
    }

    /// <summary>
    /// Plays without checking isServer. The PF RPC reaches it.
    /// </summary>
    public void PlaySoundClientFootstepSource(ESoundGroupType group)
    {
        this.FootstepSource.PlayOneShot(Singleton<AudioClipManager>.Instance.GetRandomClipFromGroup(group));
    }

    [uLink.RPC]
    public void PF(byte type)
    {
        ESoundGroupType group = (ESoundGroupType)type;
        this.PlaySoundClientFootstepSource(group);
    }

    [uLink.RPC]
    public void PS(byte type)
    {
        ESoundGroupType group = (ESoundGroupType)type;
        this.GunshotSource.PlayOneShot(Singleton<AudioClipManager>.Instance.GetRandomClipFromGroup(group));
    }

    internal void FootStep()
    {
        if (!uLink.Network.isServer)
        {
            // Uses only the horizontal speed. A velocity of (2, 5, 2) gives about 2.83, so no step
            // is played even while grounded.
            if ((this._refCache.RenderManager.AnimationInputs.VelocitySpring.CurrentValue.xz().magnitude >= 3f) && this._refCache.RenderManager.AnimationInputs.IsGrounded)
            {
                if (this._controller != null)
                {
                    EMaterialType item = this._controller.GetGroundedMaterial();
                    AudioClip randomFootstepSound = Singleton<AudioClipManager>.Instance.GetRandomFootstepSound(item);
                    this.FootstepSource.PlayOneShot(randomFootstepSound, 0.3f);
                }
                else
                {
                    this.FootstepSource.PlayOneShot(Singleton<AudioClipManager>.Instance.GetRandomFootstepSound(EMaterialType.Dirt), 0.3f);
                }
            }
        }
    }

    public void PlaySound(int soundId)
    {
        if (!uLink.Network.isServer)
        {
            // Ids 1 to 5 map to reload sounds at volumes 0.2, 0.2, 0.2, 0.5 and 1. Any other id
            // plays nothing.
            switch (soundId)
            {
                case 1:
                    ReloadSource.PlayOneShot(
                        Singleton<AudioClipManager>.Instance.GetRandomClipFromGroup(ESoundGroupType.GunHandleImpact),
                        0.2f);
                    break;
                case 2:
                    ReloadSource.PlayOneShot(
                        Singleton<AudioClipManager>.Instance.GetRandomClipFromGroup(ESoundGroupType.GunBoltPullback),
                        0.2f);
                    break;
                case 3:
                    ReloadSource.PlayOneShot(
                        Singleton<AudioClipManager>.Instance.GetRandomClipFromGroup(ESoundGroupType.GunBoltPushforward),
                        0.2f);
                    break;
                case 4:
                    ReloadSource.PlayOneShot(
                        Singleton<AudioClipManager>.Instance.GetRandomClipFromGroup(ESoundGroupType.GunClipInsert),
                        0.5f);
                    break;
                case 5:
                    ReloadSource.PlayOneShot(
                        Singleton<AudioClipManager>.Instance.GetRandomClipFromGroup(ESoundGroupType.GunClipHit),
                        1f);
                    break;
            }
        }
    }
}
