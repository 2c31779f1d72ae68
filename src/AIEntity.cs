/*
 * Acts as each entity's AI controller. Awake collects the sibling components, and OnNetInstantiate
 * builds the root intentions or reinitialises them, then starts two coroutines. Think re-selects
 * the highest-priority root intention every ThinkSpeed seconds. ActionThink runs the current
 * intention and waits for whatever speed that intention returns. Perceiving an enemy triggers an
 * immediate re-selection and a short think, and ForceThink restarts the action loop with no random
 * delay. OnNetDestroy lets intentions unsubscribe, and OnDestroy hands them back to the class
 * pool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using NodeCanvas.BehaviourTrees;
using ParadoxNotion.Design;
using UnityEngine;
using Object = UnityEngine.Object;

public class AIEntity : HurtMonoBehavior
{
    public bool IsDebug;
    [NonSerialized]
    public bool IsThinking;

    [NonSerialized]
    public EntityStats Stats;
    [NonSerialized]
    public Transform Transform;
    [NonSerialized]
    public NetworkEntityManagerPlayerServerAI EntityManager;

    public float SlowThinkSpeed = 2f;
    /// <summary>
    /// The speeds are turned into cached waits in Awake, so later changes do not affect those
    /// waits.
    /// </summary>
    public float ThinkSpeed = 1f; // seconds between deep thinks
    public float FastThinkSpeed = 0.1f;


    public AIPerception Perception;
    public IAIControlAdapter ControlAdapter;
    public AIHeightTester HeightTester;
    public ITrackedObject TrackedObject;
    public AIICommunicator Communicator;

    protected IAIRootIntention CurrentIntention;

    private Dictionary<Type, Type> _actionTypeMappings;
    private List<IAIRootIntention> _rootIntentions;
    private IAIActionMappingBuilder _actionMapping;

    WaitForSeconds _thinkWait;
    WaitForSeconds _fastThinkWait;
    WaitForSeconds _slowThinkWait;

    /// <summary>
    /// Intentions read this value, for example to decide whether to call ForceThink.
    /// </summary>
    public EThinkSpeed CurrentActionThinkSpeed = EThinkSpeed.Normal;

    public void Awake()
    {
        _thinkWait = new WaitForSeconds(ThinkSpeed);
        _fastThinkWait = new WaitForSeconds(FastThinkSpeed);
        _slowThinkWait = new WaitForSeconds(SlowThinkSpeed);
        Stats = GetComponent<EntityStats>();
        Transform = GetComponent<Transform>();
        TrackedObject = gameObject.GetComponentByInterface<ITrackedObject>();
        Communicator = gameObject.GetComponentByInterface<AIICommunicator>();
        HeightTester = gameObject.GetComponentByInterfaceInChildren<AIHeightTester>();
        ControlAdapter = gameObject.GetComponentByInterface<IAIControlAdapter>();
        EntityManager = GetComponent<NetworkEntityManagerPlayerServerAI>();
        Perception = gameObject.GetComponent<AIPerception>();
        _actionMapping = this.GetComponentByInterface<IAIActionMappingBuilder>();
        Perception.OnEnemyPerceived += OnEnemyPerceived;
    }

    public void OnNetInstantiate()
    {
        if (_rootIntentions == null)
        {
            // On the first instantiation the builder fills _rootIntentions through ref and returns
            // the interface-to-type map. Later instantiations only reinitialise the existing
            // intentions.
            _actionTypeMappings = _actionMapping.GetMappings(this, ref _rootIntentions);
        }
        else
        {
            for (int i = 0; i < _rootIntentions.Count; i++)
            {
                IAIRootIntention intention = _rootIntentions[i];
                intention.Initialize(this);
            }
        }
        Perception.ResetInternal();
        // Stopping first keeps a reused entity from running two copies of each loop.
        StopAllCoroutines();
        StartCoroutine(Think());
        _actionThinkCoroutine = StartCoroutine(ActionThink());
        IsThinking = true;
    }

    public void OnNetDestroy()
    {
        if (_rootIntentions == null)
        {
            return;
        }
        for (int i = 0; i < _rootIntentions.Count; i++)
        {
            if (_rootIntentions[i] != null)
            {
                _rootIntentions[i].OnDestroy();
            }
        }
    }

    public void OnDestroy()
    {
        if (_rootIntentions == null || !Singleton<ClassInstancePool>.HasInstance())
        {
            return;
        }
        for (int i = 0; i < _rootIntentions.Count; i++)
        {
            if (_rootIntentions[i] != null)
            {
                Singleton<ClassInstancePool>.Instance.ReleaseInstance(_rootIntentions[i]);
            }
        }
    }

    private void OnEnemyPerceived(ITrackedObject trackedObject)
    {
        if (IsThinking)
        {
            // ReEvaluatePriorities reads _rootIntentions[0], so it needs the list built in
            // OnNetInstantiate; IsThinking becomes true only after that.
            ReEvaluatePriorities();
        }
        if (CurrentIntention != null)
        {
            // This extra think uses a fixed 0.1 s delta, whatever time has actually passed.
            CurrentIntention.Think(0.1f);
        }
    }

    public IEnumerator ActionThink(bool randomYield = true)
    {
        if (randomYield)
        {
            // A random initial delay of up to ThinkSpeed spreads entity thinks across frames.
            yield return new WaitForSeconds(UnityEngine.Random.value * ThinkSpeed);
        }

        float timeDelta = ThinkSpeed;
        // Unity's bool conversion ends the loop once this component is destroyed.
        while (this)
        {
            if (IsDebug)
            {
                Debug.Log(string.Empty);
            }
            var actionThinkWaitResult = EThinkSpeed.Normal;
            if (IsThinking && CurrentIntention != null)
            {
                try
                {
                    actionThinkWaitResult = CurrentIntention.Think(timeDelta);
                }
                catch (Exception e)
                {
                    // The exception is logged and the loop carries on with a Normal wait.
                    Debug.LogException(e);
                }
            }
            var lastTime = Time.time;

            CurrentActionThinkSpeed = actionThinkWaitResult;
            yield return GetYieldAmount(actionThinkWaitResult);
            // The next delta is the real time passed during the wait, not the nominal wait length.
            timeDelta = Time.time - lastTime;
        }
    }

    public void ForceThink()
    {
        ReEvaluatePriorities();
        // Needs the handle stored by OnNetInstantiate, so ForceThink must not run before it.
        this.StopCoroutine(_actionThinkCoroutine);
        _actionThinkCoroutine = StartCoroutine(ActionThink(false));
    }

    public IEnumerator Think()
    {
        var thinkWait = new WaitForSeconds(ThinkSpeed);

        yield return new WaitForSeconds(UnityEngine.Random.value * ThinkSpeed);

        while (this)
        {
            if (this.IsThinking)
            {
                this.ReEvaluatePriorities();
            }
            yield return thinkWait;
        }
        this.gameObject.name = "Jalvavo_" + TrackedObject.GetUID();
    }

    private Coroutine _actionThinkCoroutine;

    private object GetYieldAmount(EThinkSpeed speed)
    {
        switch (speed)
        {
            case EThinkSpeed.Fast:
                return _fastThinkWait;
            case EThinkSpeed.Normal:
                return _thinkWait;
            case EThinkSpeed.Slow:
                return _slowThinkWait;
            case EThinkSpeed.Frame:
                // Yielding null resumes on the next frame.
                return null;
        }
        return EThinkSpeed.Normal;
    }

    private void ReEvaluatePriorities()
    {
        // Only a strictly higher value replaces the leader, so ties go to the lowest index:
        // priorities [0.2, 0.2, 5] select index 2.
        var priority = _rootIntentions[0].GetPriority();
        var priorityAction = _rootIntentions[0];
        for (int i = 1; i < _rootIntentions.Count; i++)
        {
            var action = _rootIntentions[i];
            var value = action.GetPriority();
            if (value > priority)
            {
                priorityAction = action;
                priority = value;
            }
        }

        if (priorityAction != CurrentIntention)
        {
            if (CurrentIntention != null)
            {
                // The old intention loses focus before the new one gains it.
                CurrentIntention.LoseFocus();
            }
            CurrentIntention = priorityAction;
            CurrentIntention.GainFocus();
        }
    }

    public AIActionDealWithThreats GetActionDealWithThreats()
    {
        for (int i = 0; i < _rootIntentions.Count; i++)
        {
            // Only AIActionDealWithThreats and its subclasses match; AIActionDealWithThreatsAsPack
            // does not derive from it.
            var dealWithThreats = _rootIntentions[i] as AIActionDealWithThreats;
            if (dealWithThreats != null)
            {
                return dealWithThreats;
            }
        }

        return null;
    }

    public Type GetIntentionMapping(Type type)
    {
        // The dictionary indexer throws KeyNotFoundException for an unmapped type.
        return _actionTypeMappings[type];
    }

    void OnDrawGizmos()
    {
    }
}
