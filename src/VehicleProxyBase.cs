/*
 * Shared client-side base for networked vehicles. It routes uLink RPCs into state reads that
 * subclasses implement and tracks the powered flag. It keeps a list of vehicle lights whose power
 * and braking follow server messages, and stores the health, owner and destroy time sent by the
 * server. Awake wires up caches, hitboxes and the driver-seat entry hook, and OnNetInstantiate
 * resets power and lights for a fresh instance. It also holds the static material counter that the
 * wheeled subclass uses to find the dominant ground material.
 */
using System.Collections.Generic;
using uLink;
using UnityEngine;

public abstract class VehicleProxyBase : HurtMonoBehavior, IMachine
{
    [LocalizationKey] public string VehicleType;
    public VehiclePassenger DriverSeat;
    public KeyObject[] LightObjectKeys;
    public ParticleSystem UnhealthyParticleSystem;
    public int InsuranceCost = 50;

    [System.NonSerialized]
    public float NormalizedHealth;

    [System.NonSerialized]
    public string Owner;

    [System.NonSerialized]
    public float DestroyTime;

    public EntityReferenceCache RefCache;
    /// <summary>
    /// Lights added by SetupLight; they are switched together for power and for braking.
    /// </summary>
    public List<VehicleLight> _lights;

    /// <summary>
    /// Body pose that subclasses cache each frame; wheel rays are cast from it.
    /// </summary>
    protected Vector3 _positionCache;
    protected Quaternion _rotationCache;
    /// <summary>
    /// Last light state applied, so UpdateStateClient reacts only to changes.
    /// </summary>
    protected bool _lightsOn;
    protected VehicleAttachmentManager _attachmentManager;
    protected CharacterAnimationInputs _driverAnimationInputs;
    protected VehiclePlayerAnimator _vehiclePlayerAnimator;

    /// <summary>
    /// Each subclass decodes its own packet layout; RPCStateUpdate forwards here.
    /// </summary>
    public abstract void ReadStateUpdate(uLink.BitStream stream);

    protected abstract void UpdateAnimationData();

    protected virtual void OnNetInstantiate()
    {
        // Fresh instances start unpowered, with the damage particles stopped and every light
        // unpowered.
        this.Powered = false;
        if ((Object)this.UnhealthyParticleSystem != (Object)null)
            this.UnhealthyParticleSystem.Stop();
        this._lightsOn = false;
        for (int index = 0; index < this._lights.Count; ++index)
            this._lights[index].SetPowered(false);
    }

    protected virtual void Awake()
    {
        this.RefCache = this.gameObject.GetOrAddComponent<EntityReferenceCache>();
        this._attachmentManager = this.GetComponent<VehicleAttachmentManager>();
        this._vehiclePlayerAnimator = this.GetComponent<VehiclePlayerAnimator>();
        // A serialized list may already hold lights; otherwise an empty one is made so the loops
        // and SetupLight can use it.
        if (this._lights == null)
            this._lights = new List<VehicleLight>();
        // The entry hook is added only when a driver seat is assigned.
        if ((bool)(Object)this.DriverSeat)
            this.DriverSeat.PostOnEnter += new SimpleDelegate(this.OnEnterVehicle);
        // The search includes inactive children, so every hitbox reports through this vehicle's
        // network view and stats.
        foreach (HitboxIdentifier hitbox in this.GetComponentsInChildren<HitboxIdentifier>(true))
        {
            hitbox.NetworkView = this.networkView;
            hitbox.Stats = this.RefCache.Stats;
        }
    }

    [uLink.RPC]
    public void RPCDestructionTimerSet() => Singleton<AlertPanelManager>.Instance.GenericTextAlert(LocalizationUtilities.TryTranslation("UI/Vehicles/Self Destruct Started Alert"), 0);

    public virtual bool IsPowered() => false;

    public virtual void GetEngineData(out float EngineRPM, out float ThrottleAmount)
    {
        EngineRPM = 0.0f;
        ThrottleAmount = 0.0f;
    }

    /// <summary>
    /// Health arrives as a byte over 255; e.g. 128 gives about 0.502.
    /// </summary>
    [uLink.RPC]
    public void RPCSetNormalizedHealth(byte normalizedHealth) => this.NormalizedHealth = (float)normalizedHealth / (float)byte.MaxValue;

    [uLink.RPC]
    public void RPCStateUpdate(uLink.BitStream stream) => this.ReadStateUpdate(stream);
    private void LateUpdate()
    {
    }
    [uLink.RPC]
    public void Unhealthy()
    {
        if (!((Object)this.UnhealthyParticleSystem != (Object)null))
            return;
        this.UnhealthyParticleSystem.Play();
    }

    [uLink.RPC]
    public void Healthy()
    {
        if (!((Object)this.UnhealthyParticleSystem != (Object)null))
            return;
        this.UnhealthyParticleSystem.Stop();
    }

    /// <summary>
    /// Sets only the braking state; light power is switched in UpdateStateClient.
    /// </summary>
    protected void SetLights(bool lightsOn)
    {
        for (int index = 0; index < this._lights.Count; ++index)
        {
            this._lights[index].SetBraking(lightsOn);
        }
    }

    /// <summary>
    /// Caches the driver's animation inputs. If the seat, passenger, reference cache, render
    /// manager or inputs is null, it logs which link is missing and leaves the cache unchanged.
    /// </summary>
    private void OnEnterVehicle()
    {
        if ((UnityEngine.Object)this.DriverSeat == (UnityEngine.Object)null)
        {
            Debug.LogError((object)"Null driver seat");
        }
        else if ((UnityEngine.Object)this.DriverSeat.Passenger == (UnityEngine.Object)null)
        {
            Debug.LogError((object)"Null passenger");
        }
        else
        {
            EntityReferenceCache driverRefCache = RefTrackedBehavior<EntityReferenceCache>.GetByTransform(this.DriverSeat.Passenger.transform);
            if ((UnityEngine.Object)driverRefCache == (UnityEngine.Object)null)
                Debug.LogError((object)"Couldn't find refCache on passenger transform", (UnityEngine.Object)this.DriverSeat.Passenger.transform);
            else if ((UnityEngine.Object)driverRefCache.RenderManager == (UnityEngine.Object)null)
            {
                Debug.LogError((object)"couldn't find renderManager");
            }
            else
            {
                if (!((UnityEngine.Object)driverRefCache.RenderManager.AnimationInputs == (UnityEngine.Object)null))
                    this._driverAnimationInputs = RefTrackedBehavior<EntityReferenceCache>.GetByTransform(this.DriverSeat.Passenger.transform).RenderManager.AnimationInputs;
                else
                    Debug.LogError((object)"couldn't find AnimationInputs");
            }
        }
    }

    [uLink.RPC]
    public virtual void UpdateStateClient(uLink.BitStream stream, uLink.NetworkMessageInfo info)
    {
        // Runs only on clients. Powered is read before the lights flag, so the sender must write
        // them in that order.
        if (uLink.Network.isServer)
            return;
        this.Powered = stream.ReadBoolean();
        bool lightsOn = stream.ReadBoolean();
        // An unchanged light state ends here, so attachments and lights are touched only on a
        // transition.
        if (lightsOn == this._lightsOn)
            return;

        for (int index = 0; index < this.LightObjectKeys.Length; ++index)
            this._attachmentManager.SetAttachmentVisible(this.LightObjectKeys[index], lightsOn);
        this._lightsOn = lightsOn;
        for (int index = 0; index < this._lights.Count; ++index)
        {
            // Null entries are logged and skipped without stopping the loop.
            if ((UnityEngine.Object)this._lights[index] == (UnityEngine.Object)null)
                Debug.LogWarning((object)string.Format("Light at index {0} is null", (object)index), (UnityEngine.Object)this);
            else
                this._lights[index].SetPowered(this._lightsOn);
        }
    }

    public bool Powered { get; set; }

    public void Invalidate() => this.RPC("RPCRequestClientSync", uLink.RPCMode.Server);

    /// <summary>
    /// Asks the server to toggle the claim, then requests a resync so the owner and timer are
    /// refreshed.
    /// </summary>
    public void TryClaim()
    {
        this.RPC("RPCToggleClaim", uLink.RPCMode.Server);
        this.Invalidate();
    }

    [uLink.RPC]
    public void RPCSyncClaimed(uLink.BitStream stream)
    {
        if (uLink.Network.isServer)
        {
            Debug.LogError((object)"This should never be called on the server!", (UnityEngine.Object)this);
        }
        else
        {
            // The owner string is read first, then the destroy time.
            this.Owner = stream.ReadString();
            this.DestroyTime = stream.ReadSingle();
        }
    }

    public VoidEventHandler Invalidated { get; set; }

    public Inventory Storage => this.RefCache.Storage;

    public EntityStats Stats => this.RefCache.Stats;

    public IUsable Usable => this.RefCache.UsableServer;

    public IUsableClient UsableClient => this.RefCache.UsableClient;

    public void ResetDestroyTimer() => this.RPC("RPCResetDestroyTimer", uLink.NetworkPlayer.server);

    public void SetupLight(
      BoneReference bone,
      Color emissionColor,
      float emissionLevel,
      bool isBrake,
      bool disableRendererUnpowered)
    {
        // If the bone or its baked transform is missing, the light list is left unchanged.
        if ((UnityEngine.Object)bone == (UnityEngine.Object)null)
            return;
        Transform boneTransform = this.RefCache.VehicleAttachmentManager.MeshManager.Baker.GetBone(bone.BoneIndex);
        if (!((UnityEngine.Object)boneTransform != (UnityEngine.Object)null))
            return;
        // A VehicleLight already on the bone is reused, the Contains check keeps the list free of
        // duplicates, and the light starts in the current light state.
        VehicleLight vehicleLight = boneTransform.gameObject.GetOrAddComponent<VehicleLight>();
        vehicleLight.EmissionColor = emissionColor;
        vehicleLight.EmissionLevel = emissionLevel;
        vehicleLight.IsBrakeLight = isBrake;
        vehicleLight.DisableRenderer = disableRendererUnpowered;
        if (!this._lights.Contains(vehicleLight))
            this._lights.Add(vehicleLight);
        vehicleLight.SetPowered(this._lightsOn);
    }

    [uLink.RPC]
    public void RPCSetDead(bool dead)
    {
        Dictionary<int, VehicleOwnershipClientData> ownedVehicles = Singleton<VehicleOwnershipManagerClient>.Instance.GetOwnedVehicles();
        VehicleOwnershipClientData ownershipClientData;
        // Only vehicles in the local owned list are updated; others are ignored.
        if (!ownedVehicles.TryGetValue(this.networkView.ViewID.Id, out ownershipClientData))
            return;
        ownershipClientData.Dead = dead;
    }

    public void TogglePoweredClient()
    {
    }

    [ContextMenu("DumpOwner")]
    public void DumpOwner() => Debug.Log(Owner == null ? (object)"unowned" : (object)this.Owner);

    public void RemoveLight(BoneReference bone)
    {
        if ((UnityEngine.Object)bone == (UnityEngine.Object)null)
            return;
        Transform boneTransform = this.RefCache.VehicleAttachmentManager.MeshManager.Baker.GetBone(bone.BoneIndex);
        // Only the first light found on that bone is removed and destroyed.
        for (int index = 0; index < this._lights.Count; ++index)
        {
            if ((UnityEngine.Object)this._lights[index].transform == (UnityEngine.Object)boneTransform)
            {
                VehicleLight light = this._lights[index];
                this._lights.RemoveAt(index);
                UnityEngine.Object.Destroy((UnityEngine.Object)light);
                break;
            }
        }
    }
    /// <summary>
    /// Static, so every vehicle shares it; callers clear it before each count.
    /// </summary>
    protected static Dictionary<EMaterialType, int> _materialCounter = new Dictionary<EMaterialType, int>(new MaterialComparer());
}
