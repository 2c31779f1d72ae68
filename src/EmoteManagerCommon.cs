/*
 * Shared base for the owner, proxy and server emote managers. BeginEmote, which runs on clients
 * only, forces third person, disables controls and fires animator triggers. After EntryTime it
 * applies crouch and hands over to UpdateEmote, which advances Timer and reapplies the movement
 * effects each frame until CurrentlyEmoting is cleared. ExitEmote clears that flag, fires the end
 * trigger, restores crouch, waits until the server-given exit time and then undoes perspective and
 * controls. PerspectiveCache and CrouchingCache carry state from begin to end, so an end must pair
 * with the begin of the same CurrentEmote.
 */
using System.Collections;
using uLink;
using UnityEngine;

public abstract class EmoteManagerCommon : HurtMonoBehavior
{
    public EmoteCollection Emotes;

    /// <summary>
    /// CurrentlyEmoting runs from the begin until the exit starts. CurrentlyExiting then runs until
    /// the exit time passes.
    /// </summary>
    public bool CurrentlyEmoting { get; set; }
    public bool CurrentlyExiting { get; set; }

    protected PlayerStatManager StatManager;
    protected CharacterMotorSimple CharacterMotor;

    protected EmoteConfiguration CurrentEmote;

    protected float Timer;
    protected bool CrouchingCache;
    protected EPerspective PerspectiveCache;
    protected Coroutine CurrentEmoteCoroutine;

    protected PlayerRenderManager RenderManager;

    protected virtual void Awake()
    {
        StatManager = GetComponent<PlayerStatManager>();
        CharacterMotor = GetComponent<CharacterMotorSimple>();
        
        if (uLink.Network.isClient)
        {
            // RenderManager is fetched only on clients. BeginEmote and ExitEmote read it and
            // return early on the server.
            RenderManager = GetComponent<PlayerRenderManager>();
        }

        // Subclasses set up here, after the shared components are cached.
        Initialize();
    }
    
    protected IEnumerator BeginEmote(EmoteConfiguration emote)
    {
        if (!uLink.Network.isClient)
        {
            Debug.LogError("Calling this from the server?");
            yield break;
        }
        
        CurrentlyEmoting = true;

        if (emote.ForcesThirdPerson)
        {
            // The perspective saved here is restored by EndMovement at the end of the exit.
            PerspectiveCache = CharacterMotor.State.Perspective;
            CharacterMotor.ChangePerspective(EPerspective.ThirdPerson);
            CharacterMotor.LockPerspective(true);
        }

        if (emote.DisablesMovement)
        {
            CharacterMotor.DisableControls();
        }

        //To avoid issues with idle animations not being up to date and applying their last keyframe
        //We wait a frame for animation update to happen and avoid weird T-poses for single frame.
        
        yield return null;

        for (int i = 0; i < RenderManager.Animators.Count; i++)
        {
            Animator animator = RenderManager.Animators[i];
            
            if (!animator.isActiveAndEnabled)
            {
                continue;
            }
            
            animator.ResetTrigger("EndEmote");
            animator.SetInteger("EmoteIndex", emote.AnimationIndex);
            animator.SetTrigger("StartEmote");
        }
        
        // The entry wait is measured on the server's network clock, so it shares the server's time
        // base.
        double entryTimer = NetworkTime.serverTime + emote.EntryTime;

        while (NetworkTime.serverTime < entryTimer)
        {
            yield return null;
        }

        if (emote.Crouch)
        {
            // Crouch is applied only after the entry, and the previous state is saved so the exit
            // can put it back.
            CrouchingCache = CharacterMotor.State.IsCrouching;
            CharacterMotor.State.IsCrouching = true;
        }

        // BeginEmote does not finish until the UpdateEmote loop ends.
        yield return StartCoroutine(UpdateEmote());
    }

    protected IEnumerator UpdateEmote()
    {
        while (CurrentlyEmoting)
        {
            // A null CurrentEmote ends the loop on its own by clearing CurrentlyEmoting.
            if (CurrentEmote != null)
            {
                // In this class Timer only counts up. The server subclass resets it to zero when
                // each emote starts.
                Timer += Time.deltaTime;
                // The effects are reapplied every frame, so anything that stands the player up,
                // switches view or enables controls mid-emote is overridden.
                TickMovement();
                TickEmote();
            }
            else
            {
                CurrentlyEmoting = false;
            }
            
            yield return null;
        }
    }
    
    protected void TickMovement()
    {
        if (CurrentEmote.Crouch)
        {
            CharacterMotor.State.IsCrouching = true;
        }
        if (CurrentEmote.DisablesMovement)
        {
            CharacterMotor.DisableControls();
        }
        if (CurrentEmote.ForcesThirdPerson)
        {
            CharacterMotor.ChangePerspective(EPerspective.ThirdPerson);
        }
    }

    protected void EndMovement()
    {
        if (CurrentEmote.ForcesThirdPerson)
        {
            CharacterMotor.ChangePerspective(PerspectiveCache);
            CharacterMotor.LockPerspective(false);
        }
        if (CurrentEmote.DisablesMovement)
        {
            CharacterMotor.EnableControls();
        }
    }

    protected IEnumerator ExitEmote(double exitTimer)
    {
        if (!uLink.Network.isClient)
        {
            Debug.LogError("Calling this from the server?");
            yield break;
        }
        
        CurrentlyEmoting = false;
        CurrentlyExiting = true;

        for (int i = 0; i < RenderManager.Animators.Count; i++)
        {
            Animator animator = RenderManager.Animators[i];
            
            if (!animator.isActiveAndEnabled)
            {
                continue;
            }
            
            animator.SetTrigger("EndEmote");
            animator.ResetTrigger("StartEmote");
        }
        
        // Stands the player up only if the emote forced the crouch, the player was not crouching
        // before, and there is room to stand. Otherwise the crouch stays.
        if (CurrentEmote.Crouch && !CrouchingCache && CharacterMotor.CanStandUp())
        {
            CharacterMotor.State.IsCrouching = CrouchingCache;
        }

        // exitTimer is an absolute server time received from the server's RPC.
        while (NetworkTime.serverTime < exitTimer)
        {
            yield return null;
        }
        
        // Perspective and controls come back only after the exit animation time has passed.
        EndMovement();

        CurrentlyExiting = false;
    }

    protected virtual void Initialize()
    {
    }

    protected virtual void TickEmote()
    {
    }
}
