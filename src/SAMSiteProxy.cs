/*
 * Client-side visuals of a SAM site. The ChangeTarget RPC supplies a network view id that is
 * resolved to a GameObject lazily. Each FixedUpdate turns the swivel and pitch parts straight at
 * that object's position, or back to rest when there is no target. The ChangeState RPC recolours
 * the state light and starts or stops the alert sound, while FixedUpdate makes the light blink.
 */
using RootMotion.FinalIK;
using UnityEngine;
using uLink;

[SDKScript]
public class SAMSiteProxy : HurtMonoBehavior
{
    public Color DormantLightColor = Color.blue;
    public Color AlertLightColor = Color.yellow;
    public Color AttackingLightColor = Color.red;

    public Transform SwivelTransform;
    public Transform PitchTransform;
    public Light StateLight;
    public ImpulseSoundConfigGroup AlertSound;

    private SAMSiteState _currentState;
    private GameObject _currentTarget;
    private RotationLimitHinge _swivelLimit;
    private RotationLimitHinge _pitchLimit;
    private HNetworkViewID TargetViewId;
    private float _nextFlash;
    private AudioSourceSession _audioSession;

    public void Awake()
    {
        // The swivel has no limits and turns around the up axis, while pitch is held between -89
        // and 50 degrees around the right axis. Both limit components are disabled;
        // UpdateAnimation applies them with explicit Apply calls after each LookAt.
        _swivelLimit = SwivelTransform.gameObject.AddComponent<RotationLimitHinge>();
        _pitchLimit = PitchTransform.gameObject.AddComponent<RotationLimitHinge>();
        _swivelLimit.useLimits = false;
        _swivelLimit.enabled = false;
        _pitchLimit.enabled = false;

        _swivelLimit.min = 0f;
        _swivelLimit.max = 99999;
        _swivelLimit.axis = Vector3.up;

        _pitchLimit.min = -89f;
        _pitchLimit.max = 50f;
        _pitchLimit.axis = Vector3.right;

        _nextFlash = 0f;
    }

    public void OnNetInstantiate()
    {
        _currentState = SAMSiteState.Dormant;
        _currentTarget = null;
        TargetViewId = HNetworkViewID.unassigned;
    }

    private void FixedUpdate()
    {
        if (_currentTarget == null || !_currentTarget.gameObject.activeInHierarchy)
            _currentTarget = null;
        UpdateAnimation();
        // The light stays on for 0.2 s and off for 1 s: switched on at 5.0, it goes off at 5.2 and
        // comes back on at 6.2.
        if (_nextFlash < Time.time)
        {
            StateLight.enabled = !StateLight.enabled;
            _nextFlash = Time.time + (StateLight.enabled ? 0.2f : 1f);
        }
    }

    private void UpdateAnimation()
    {
        UpdateViewRef();
        if (_currentTarget != null)
        {
            Vector3 lookat = _currentTarget.transform.position;
            SwivelTransform.LookAt(lookat);
            _swivelLimit.Apply();
            PitchTransform.LookAt(lookat);
            _pitchLimit.Apply();
        }
        else
        {
            SwivelTransform.localRotation = Quaternion.identity;
            PitchTransform.localRotation = Quaternion.identity;
        }
    }

    [RPC]
    public void ChangeState(SAMSiteState state)
    {
        if (state == _currentState)
            return;
        var oldstate = _currentState;
        _currentState = state;
        switch (state)
        {
            case SAMSiteState.Dormant:
                StateLight.color = DormantLightColor;
                if (_audioSession != null)
                {
                    _audioSession.Cancel();
                    _audioSession = null;
                }
                break;
            case SAMSiteState.Alert:
                // The alert sound starts only when coming from Dormant, so falling back from
                // Attacking to Alert keeps the running session instead of starting another. Only
                // Dormant cancels it.
                if (oldstate == SAMSiteState.Dormant)
                    _audioSession = Singleton<AudioManager>.Instance.Play(AlertSound, transform.position, false, null, float.MaxValue);
                StateLight.color = AlertLightColor;
                break;
            case SAMSiteState.Attacking:
                StateLight.color = AttackingLightColor;
                break;
        }
    }

    [RPC]
    public void ChangeTarget(HNetworkViewID viewId)
    {
        this.TargetViewId = viewId;
        this._currentTarget = null;
        UpdateViewRef();
    }

    private void UpdateViewRef()
    {
        if (TargetViewId == HNetworkViewID.unassigned)
        {
            _currentTarget = null;
            return;
        }
        // A resolved target is kept. Until the view is found, each call repeats the lookup, so a
        // target not yet present locally is picked up on a later frame.
        if (_currentTarget != null) return;
        var view = Singleton<HNetworkManager>.Instance.FindView(TargetViewId);
        if (view != null)
            _currentTarget = view.gameObject;
        else
        {
            _currentTarget = null;
        }
    }
}
