/*
 * Forwards animation events to the ICreatureSoundManager found among the ancestors at Start.
 * Footsteps play only off the server, while attack events are forwarded on the server too.
 */
using UnityEngine;

public class CreatureAnimationEventSoundManager : HurtMonoBehavior
{
    private ICreatureSoundManager _audioManager;

    public CreatureAnimationEventSoundManager()
    {
    }

    public void Start()
    {
        _audioManager = transform.GetComponentByInterfaceInAncestors<ICreatureSoundManager>();
    }

    public void Footstep()
    {
        if (!uLink.Network.isServer)
        {
            _audioManager.PlayFootstep();
        }
    }

    public void Attack()
    {
        _audioManager.PlayAttack();
    }
}
