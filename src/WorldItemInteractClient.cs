/*
 * Tracks which usable device the local player is aiming at, and drives touching and using it from
 * the Use button. Each frame Think calls CheckVicinity, which raycasts from the fire position and
 * swaps the single current touch through EndTouch and BeginTouch. It drops that touch 0.5 s after
 * the last hit unless the device is in use. Alongside that one touch, a multitouch set of nearby
 * devices is kept in step with the interaction tab manager. BlastCastClient fills it from a local
 * sphere of raycasts, SyncTouches reconciles it with the view ids the server sends, and
 * BreakTouchRPC removes single entries. Local devices such as the handcrafting device can be
 * touched and used but never enter multitouch, and EndTouch leaves them in use.
 */
using System.Collections.Generic;
using UnityEngine;

public class WorldItemInteractClient : HurtMonoBehavior
{
    /// <summary>
    /// The single focused device, already resolved through any redirect; null after EndTouch.
    /// </summary>
    private IUsableClient _currentlyTouching;
    /// <summary>
    /// Time.time of the last raycast hit that confirmed a device, compared against
    /// TOUCHING_USE_TIMEOUT.
    /// </summary>
    private float _lastTouch;
    private bool _using;
    private bool _touching;
    /// <summary>
    /// Previous frame's Use state, so Think reacts only to press and release edges.
    /// </summary>
    private bool _lastUseButton;

	// Used to touch but *not* use devices in multitouch
	public LocalDevice HandcraftingDevice;
	public LocalDevice ClansDevice;

    // Multitouch state
    private HashSet<IUsableClient> _multiTouch = new HashSet<IUsableClient>();
    /// <summary>
    /// Seconds without a confirming hit before a touch that is not in use is dropped.
    /// </summary>
    private const float TOUCHING_USE_TIMEOUT = 0.5f;

    /// <summary>
    /// Both references are set in Start and dereferenced without checks, so Start must run before
    /// Think or CheckVicinity.
    /// </summary>
    private EntityReferenceCache _refCache;
	private EmoteManagerOwner _emoteManager;

	// Buffers used for blast cast and multitouch sync
	private HashSet<IUsableClient> _usableBuffer = new HashSet<IUsableClient>();
    private HashSet<IUsableClient> _addBuffer = new HashSet<IUsableClient>();
    private HashSet<IUsableClient> _removeBuffer = new HashSet<IUsableClient>();

    private void Start()
    {
		_refCache = this.GetComponent<EntityReferenceCache>();
		_emoteManager = this.GetComponent<EmoteManagerOwner>();
    }

	/// <summary>
	/// Routes through TouchAndUse, so any current use is ended and HUD windows close before the
	/// handcrafting device is touched and used.
	/// </summary>
	public void GoGoHandcrafting()
	{
		if (HandcraftingDevice == null)
		{
			Debug.LogError("No handcrafting device assigned!");
			return;
		}

		this.TouchAndUse(this.HandcraftingDevice);
	}

    /// <summary>
    /// On a press with nothing in use, BeginUse runs with a server blast cast. A second press on a
    /// toggle device, or releasing a HoldToUse device, ends the touch and with it the use.
    /// _lastUseButton is updated even with no touch, so holding Use while the aim moves onto a
    /// device does not start a use.
    /// </summary>
    public void Think( ref InputControls input)
    {
        CheckVicinity();

		// _touching alone is not enough: the device may have been destroyed or deactivated since
		// it was touched.
		if (_touching && HasTouching())
		{
			if (input.Use && !_lastUseButton)
			{
				if (!_using)
				{
					BeginUse(true);
				}
				else if (_using && !_currentlyTouching.HoldToUse())
				{
					EndTouch();
				}
			}
			else if (!input.Use && _lastUseButton)
			{
				if (_using && _currentlyTouching.HoldToUse())
				{
					EndTouch();
				}
			}
		}

		_lastUseButton = input.Use;
    }

    /// <summary>
    /// While a device is in use no raycast runs and the timeout is skipped, so the touch stays
    /// pinned to the used device until Think, a sync or the validity check ends it.
    /// </summary>
    public void CheckVicinity()
    {
        var pos = _refCache.PlayerCamera.SimData.FirePositionWorldSpace;
        var dir = _refCache.PlayerCamera.SimData.FireDirectionWorldSpace;
        var center = _refCache.PlayerCamera.SimData.CamPivotWorldSpace;

		// In a vehicle or an emote the touch ends, although EndTouch still keeps an in-use local
		// device open.
		if (_refCache.Motor.InsideVehicle != null || _emoteManager.CurrentlyEmoting || _emoteManager.CurrentlyExiting)
		{
			EndTouch();
			return;
		}

        RaycastHit result;
        LayerMask mask = LayerMaskManager.Interactions;
        if (!_using && Physics.Raycast(pos, dir, out result, 10f, mask))
        {
            var interface_ = result.transform.gameObject.GetComponentByInterface<IUsableClient>();

            // Disabled components are ignored; the cast assumes every IUsableClient is a
            // MonoBehaviour.
            if (interface_ != null && ((MonoBehaviour)interface_).enabled)
            {
                // In third person the camera is offset, so a second ray from the camera pivot must
                // reach the same collider within 3 units.
                if (_refCache.Motor.GetPerspective() == EPerspective.ThirdPerson)
                {
                    if (EyesightCheck(center, result.point, result.collider, mask))
                    {
                        _lastTouch = Time.time;

                        // _lastTouch is refreshed on every hit, but touch events rerun only when
                        // the device changes.
                        if(_currentlyTouching != interface_)
                        {
                            EndTouch();
                            BeginTouch(interface_);
                        }
                    }
                }
                else if (_refCache.Motor.GetPerspective() == EPerspective.FirstPerson && (result.point - center).sqrMagnitude < 3 * 3)
                {
                    _lastTouch = Time.time;

                    if (_currentlyTouching != interface_)
                    {
                        EndTouch();
                        BeginTouch(interface_);
                    }
                }
            }
        }

        // Example: last hit at t=10.0 and now t=10.6 gives 0.6 > 0.5, so the touch ends.
        if(HasTouching() && (Time.time - _lastTouch > TOUCHING_USE_TIMEOUT) && !_using)
        {
            EndTouch();
        }

        // Ends a touch whose device was destroyed or went inactive, including one in use.
        CheckDistanceBreakTouch();
    }

    /// <summary>
    /// Redirects are replaced by their target before anything is stored. Local devices become the
    /// current touch but get no touch event, popup or multitouch entry.
    /// </summary>
    private void BeginTouch(IUsableClient touching)
    {
        // second failsafe, once again ignore destroyed objects
        if (touching.IsNullOrDestroyed())
        {
            Debug.LogError("You are trying to touch a null or destroyed device");
            DumpMultitouch();
            return;
        }

        var redirect = touching as UsableRedirectClient;
        if (redirect)
        {
            touching = redirect.GetRedirectTarget();
        }

        _touching = true;
        _currentlyTouching = touching;

        var local = touching as LocalDevice;
        if (local != null)
        {
            // No touching events and they shouldn't appear in multitouch
            return;
        }

        _currentlyTouching.StartTouchClient();

        var display = _currentlyTouching.GetDisplayData();
        if (display != null)
        {
            Singleton<InteractPopupOverlay>.Instance.OpenOverlay(display);
        }

        // HashSet.Add returns false for an existing entry, so the tab manager hears about each
        // device once.
        if(_multiTouch.Add(touching))
        {
            // Safe to say that this device did not already exist in the multitouch list
            Singleton<InteractionTabManager>.Instance.AddDevice(touching);
        }
    }

    /// <summary>
    /// Any current use is ended first because BeginTouch and BeginUse overwrite _currentlyTouching.
    /// BeginUse(false) skips the server blast cast that a button press requests.
    /// </summary>
    public void TouchAndUse(IUsableClient interactable)
    {
        // No equivalent to focuswindow on a specific window
        if (_using)
        {
            EndUse();
        }

        var playerHud = Singleton<GameManager>.Instance.FocusedPlayer.GetComponent<PlayerHudManager>();
        playerHud.CloseAll(false);

        BeginTouch(interactable);
        BeginUse(false);
    }

    /// <summary>
    /// Clears the touch, ending any use first, except for an in-use local device, where it returns
    /// early and leaves everything set.
    /// </summary>
    public void EndTouch()
    {
        if (_touching)
        {
            if (_using)
            {
                // Never stopping using a local device behind the ui
                if (_currentlyTouching is LocalDevice)
                {
                    return;
                }
                else
                {
                    EndUse();
                }
            }

            _touching = false;

            // EndTouchClient is sent only to a device that still exists and is active.
            if (this.HasTouching())
            {
                _currentlyTouching.EndTouchClient();
            }
            
            // The overlay is closed only if its singleton exists, as when called from OnDestroy.
            if(Singleton<InteractPopupOverlay>.HasInstance())
            {
                Singleton<InteractPopupOverlay>.Instance.CloseOverlay();
            }
        }

        _currentlyTouching = null;
    }

    /// <summary>
    /// The flag is passed on to the device's StartUse; Think passes true and TouchAndUse passes
    /// false.
    /// </summary>
    private void BeginUse(bool runServerBlastCast)
    {
        _using = true;
        _currentlyTouching.StartUse(this, runServerBlastCast);

        Singleton<InteractionTabManager>.Instance.OnUseDevice(_currentlyTouching);
    }

    /// <summary>
    /// _using is cleared before the device is told, and any exception it throws is logged and
    /// swallowed. If the tab manager is active with no left window open, it falls back to
    /// handcrafting.
    /// </summary>
    public void EndUse()
    {
        if (_using)
        {
            _using = false;

            if (this.HasTouching())
            {
                try
                {
                    _currentlyTouching.EndUse(this);
                }
                catch (System.Exception e)
                {
                    Debug.Log("End use failed race condition " + e.Message + "\n" + e.StackTrace);
                }
            }

            // Reset back to handicrafting
            if (Singleton<InteractionTabManager>.Instance.IsActive && !WindowManager.IsLeftWindowOpen())
            {
                GoGoHandcrafting();
            }
        }
    }

    /// <summary>
    /// True only if the first collider hit on the way to target, within 3 units, is the expected
    /// one, so blocked or distant targets fail.
    /// </summary>
    private bool EyesightCheck(Vector3 origin, Vector3 target, Collider expected, int mask)
    {
        RaycastHit result;

        return (Physics.Raycast(origin, target - origin, out result, 3f, mask) && result.collider == expected);
    }

    private void CheckDistanceBreakTouch()
    {
        if (_touching && !this.HasTouching())
        {
            this.EndTouch();
        }
    }

    /// <summary>
    /// IsNullOrDestroyed is checked first, so a null or destroyed device never has IsActive called.
    /// </summary>
    private bool HasTouching()
    {
        return !_currentlyTouching.IsNullOrDestroyed() && _currentlyTouching.IsActive();
    }

    private void OnDestroy()
    {
        EndTouch();
    }

    // *******************
    // Multitouch Methods
    // *******************

    /// <summary>
    /// Sends an RPC to the server indicating that we did a blast cast. The server
    /// will perform its own blast cast, and send back the networkview ids of every
    /// device that it finds. So, if there is no ID for that device on the client,
    /// then it was out of range.
    /// </summary>
    public void BlastCastClient(bool alertServer = false)
    {
        if (alertServer)
        {
            this.RPC("BlastCastServerRPC", uLink.RPCMode.Server);
        }

        HashSet<IUsableClient> found = this.NewBlastCast(_refCache.PlayerCamera.SimData.CamPivotWorldSpace, 3f);

        // Add anything new to multitouch
        foreach(var usable in found)
        {
            if(_multiTouch.Add(usable))
            {
                Singleton<InteractionTabManager>.Instance.AddDevice(usable);
            }
        }

        if (alertServer)
        {
            GoGoHandcrafting();
        }
    }

    [uLink.RPC]
    public void SyncTouches(uLink.BitStream stream, uLink.NetworkMessageInfo info)
    {
        // This is stupid. It needs to be parsed before anything else can sanely happen
        bool reopenWindows = stream.ReadBoolean();

        byte count = stream.ReadByte();
        _addBuffer.Clear();
        _removeBuffer.Clear();
        _usableBuffer.Clear();

        for (int i = 0; i < count; i++)
        {
            var id = stream.ReadUInt16();
            var networkView = Singleton<HNetworkManager>.Instance.FindView(new HNetworkViewID((int)id));
            if (networkView == null)
            {
                Debug.LogWarningFormat("Couldn't find networkView on blast cast sync {0}", id);
                continue;
            }

            var usable = networkView.GetComponent<IUsableClient>();
            if (usable.IsNullOrDestroyed())
            {
                Debug.LogFormat(networkView, "Could not find IUsableClient on blast cast sync {0}", networkView.name);
                continue;
            }

            _usableBuffer.Add(usable);
        }

        foreach(var usable in _usableBuffer)
        {
            if(!_multiTouch.Contains(usable))
            {
                _addBuffer.Add(usable);
            }
        }

        foreach (var usable in _multiTouch)
        {
            if (!_usableBuffer.Contains(usable))
            {
                _removeBuffer.Add(usable);
            }
        }

        foreach (var usable in _addBuffer)
        {
            if (_multiTouch.Add(usable))
            {
                Singleton<InteractionTabManager>.Instance.AddDevice(usable);
            }
        }

        foreach (var usable in _removeBuffer)
        {
            if (_multiTouch.Remove(usable))
            {
                Singleton<InteractionTabManager>.Instance.RemoveDevice(usable);
            }

			// The device that's behind the ui might not be the one that was broken
			// hence, make sure it's connected before ending use
			if((_currentlyTouching == usable) && _using)
			{
				this.EndTouch();
			}
        }

		// Don't goto handicrafting if we're in a use
		bool doGo = _using ? false : reopenWindows;
		if(doGo)
		{
			GoGoHandcrafting();
		}
    }

    /// <summary>
    /// Attempts to break the touch on a given device. This likely happened as a result of
    /// multitouch being out of range from a blast cast or syncing performed by the server.
    /// </summary>
    /// <param name="device"></param>
    public void BreakTouch(IUsableClient device)
    {
        if (_multiTouch.Remove(device))
        {
            Singleton<InteractionTabManager>.Instance.RemoveDevice(device);

            if (_currentlyTouching == device)
            {
                EndTouch();

                if (Singleton<InteractionTabManager>.Instance.isActiveAndEnabled)
                {
                    _refCache.InteractClient.GoGoHandcrafting();
                }
            }
        }
    }

    [uLink.RPC]
    public void BreakTouchRPC(HNetworkViewID id)
    {
        var networkView = Singleton<HNetworkManager>.Instance.FindView(id);
        if (networkView == null)
        {
            Debug.LogWarningFormat("Couldn't find network view for id {0}", id.Id);
            return;
        }

        var device = networkView.GetComponent<IUsableClient>();
        if (device == null)
        {
            Debug.LogWarningFormat(networkView, "Couldn't find usable device on {0}", networkView.name);
            return;
        }

        BreakTouch(device);
    }

    [ContextMenu("Dump currently touching")]
    public void DumpCurrentlyTouching()
    {
        if (_currentlyTouching == null)
        {
            Debug.Log("CURRENTLY TOUCHING NULL");
            return;
        }

        // Assumes the device is a MonoBehaviour, as the rest of the class does.
        var go = ((MonoBehaviour)_currentlyTouching).gameObject;

        Debug.LogFormat(go, "Touching {0}", go.name);
    }

    [ContextMenu("Dump Multitouch")]
    public void DumpMultitouch()
    {
        Debug.LogFormat("Dumping {0} touches", _multiTouch.Count);

        foreach(var usable in _multiTouch)
        {
            if(usable.IsNullOrDestroyed())
            {
                Debug.Log("NULL ENTRY");
                continue;
            }

            var mono = (MonoBehaviour)usable;
            Debug.LogFormat(mono, "{0} : {1}", mono.name, mono.GetType());
        }
    }

	/// <summary>
	/// Null whenever nothing is in use, even if a device is touched.
	/// </summary>
	public IUsableClient GetInUseDevice()
	{
		if (_using)
			return _currentlyTouching;

		return null;
	}

	/// <summary>
	/// Returns the live set; changes made through it bypass the tab manager notifications.
	/// </summary>
	public HashSet<IUsableClient> GetTouches()
	{
		return _multiTouch;
	}

    private IUsableClient GetClosestInterfaceDevice()
    {
        float dist = float.MaxValue;
        IUsableClient closest = null;

        var itr = _multiTouch.GetEnumerator();
        Vector3 position = this.transform.position;
        while (itr.MoveNext())
        {
            float tmp = (itr.Current.GetPosition() - position).sqrMagnitude;
            if(tmp < dist && itr.Current.HasInterface())
            {
                closest = itr.Current;
                dist = tmp;
            }
        }

        return closest;
    }

    /// <summary>
    /// Casts rays in directions from a 15 by 15 unit-sphere pattern. Each ray is re-fired 0.01 past
    /// every hit with its budget reduced, so stacked devices are all found. Example: radius 3 and a
    /// hit at 1.2 leave 3 - 1.21 = 1.79 for the next segment. A collider with no usable component
    /// stops that direction. Trigger colliders count.
    /// </summary>
    public HashSet<IUsableClient> NewBlastCast(Vector3 position, float radius)
    {
        _usableBuffer.Clear();

        Vector3 originPos = position;
		float remainingRadius = radius;
        LayerMask targetMask = LayerMaskManager.Interactions;
        RaycastHit hit;

        foreach (var dir in PhysicsHelpers.GenerateUnitSphereEnumerator(15, 15))
        {
            Vector3 currentOriginPos = originPos;
            float currentConsumedRadius = remainingRadius;

            while (Physics.Raycast(currentOriginPos, dir, out hit, currentConsumedRadius, targetMask, QueryTriggerInteraction.Collide))
            {
                // Move our line along
                currentOriginPos = hit.point + dir * 0.01f;

                currentConsumedRadius -= (hit.distance + .01f);

                var usable = hit.collider.GetComponent<IUsableClient>();
                if (usable.IsNullOrDestroyed())
                {
                    break;
                }

                var redirect = usable as UsableRedirectClient;
                if (redirect != null)
                {
                    usable = redirect.GetRedirectTarget();
                }
                
                _usableBuffer.Add(usable);
            }
        }

        return _usableBuffer;
    }

    [ContextMenu("Profile blast cast")]
    public void ProfileBlastCast()
    {
        // Editor-only timing hook; the result is discarded.
        this.NewBlastCast(_refCache.PlayerCamera.SimData.FirePositionWorldSpace, 10f);
    }
}
