/*
 * Runs a dropped item in the world on the server. SpawnWorldItem picks a prefab, either the
 * default or an override from the item's attachment builder. It net-instantiates the prefab with
 * the item id as initial data, passes the starting rigidbody state and puts the item in the
 * object's one-slot inventory. Setup then reads that id back, waits for baked display data, and
 * sets scale and renderer. Rigidbody state that arrives before Setup finishes is stored and
 * applied at its end.
 */
using System;
using System.Collections;
using UnityEngine;

[SDKScript(Full = true)]
public class WorldItemServer : HurtMonoBehavior, IRigidbodyInitialStateReceiver, IPreBuildStep
{
    private static WaitForSeconds _forceSleepTimeout = new WaitForSeconds(20f);
    private const float DefaultMass = 10f;
    public int CurrentItemId;
    public bool BakeCollider = true;
    public float MinSize = 0.2f;
    public float DestroyTime = 280f;
    protected Inventory Inventory;
    protected NetMovementRigidBodyServer Movement;
    protected EntityStats EntityStats;
    protected ItemObject Item;
    protected ItemDisplayDataRenderer DisplayDataRenderer;
    private ItemDisplayDataManager.DisplayDataBakeJob _bakeJob = new ItemDisplayDataManager.DisplayDataBakeJob();
    private ItemDisplayDataManager.DisplayDataBakeJob _jobActual;
    protected RigidbodyState? InitialRigidbodyState;
    protected bool IsInitialised;
    protected float ScaleAmount = 1f;

    /// <summary>
    /// Needs DestroyInTime, Inventory, BaseUsableDevice, NetMovementRigidBodyServer and EntityStats
    /// on the same object, all of which OnPrebuild adds; if any is missing, setting its field
    /// throws.
    /// </summary>
    public void Awake()
    {
        var destroy = gameObject.GetComponent<DestroyInTime>();
        destroy.DestroyDelay = DestroyTime;

        Inventory = gameObject.GetComponent<Inventory>();
        Inventory.SetCapacity(1);

        var usable = gameObject.GetComponent<BaseUsableDevice>();
        usable.MinDistanceDontDeny = 6f;

        Movement = gameObject.GetComponent<NetMovementRigidBodyServer>();
        EntityStats = gameObject.GetComponent<EntityStats>();
        EntityStats.TickRate = 0.1f;
        EntityStats.TickSelf = true;

        Initialise();
    }

    public virtual void Initialise()
    {
        DisplayDataRenderer = gameObject.GetOrAddComponent<ItemDisplayDataRenderer>();
        DisplayDataRenderer.HasCollider = BakeCollider;
        DisplayDataRenderer.Center = true;
    }

    protected virtual void OnNetInstantiate()
    {
        // Marking the object uninitialised makes SetRigidbodyInitialState store its state until
        // Setup finishes instead of applying it now.
        IsInitialised = false;
        transform.localScale = Vector3.one;
        StartCoroutine(Setup());
    }

    public virtual void OnNetDestroy()
    {
        // Cancels only a bake that exists, still has a bake buffer and hasn't finished; a false
        // result from the cancel is logged.
        if (_jobActual != null && _jobActual.BakeBuffer != null && 
            !_jobActual.Finished && !Singleton<ItemDisplayDataManager>.Instance.CancelItemDisplayDataRequest(_jobActual))
            Debug.LogError("Failed to correctly cancel ItemDisplayDataManager job?");

        _bakeJob.BakeBuffer = null;
        StopAllCoroutines();
        DisplayDataRenderer.SetEnabled(false);
        Item.IsEquipped = false;
        Item = null;
    }

    private IEnumerator Setup()
    {
        // The item id passed to NetInstantiate by SpawnWorldItem.
        var itemID = networkView.InitialData;
        CurrentItemId = itemID;
        Item =
            Singleton<GlobalItemManager>.Instance.GetItemWithoutDummy(itemID);
        if (Item == null)
        {
            Debug.LogError("Invalid itemID " + itemID);
            IsInitialised = false;
            yield break;
        }

        Item.IsEquipped = true;
        Singleton<GlobalItemManager>.Instance.ItemEquipped(Item, networkView);
        IItemComponentObject source = Item;
        // Items without a unique appearance bake their display data from their generator instead
        // of the item itself.
        if (!Item.HasUniqueAppearance())
            source = Item.Generator;
        ItemDisplayDataManager manager = Singleton<ItemDisplayDataManager>.Instance;
        _bakeJob.SetData(source, EPoseContext.WorldItem, Coord.One);
        _jobActual = manager.RequestItemDisplayData(_bakeJob);
        // Polls one frame at a time; if the manager no longer reports the job alive, it logs and
        // carries on with whatever output buffer the job has.
        while (!_jobActual.Finished)
        {
            if (!manager.JobIsAlive(_jobActual))
            {
                Debug.LogError("ItemDisplayDataManager.DisplayDataBakeJob died somehow!");
                break;
            }
            yield return null;
        }


        // An empty bake result falls back to the manager's default display data.
        if (_jobActual.OutputBuffer.IsNullOrEmpty())
            DisplayDataRenderer.SetData(null, manager.DefaultDisplayData);
        else
            DisplayDataRenderer.SetData(_jobActual.BakeBuffer, _jobActual.OutputBuffer);

        // Clearing the job reference stops OnNetDestroy from trying to cancel a job that is
        // already done.
        _jobActual = null;


        ScaleAmount = GetWorldItemScaleMultiplier(Item);

        OnPostSetup();
        DisplayDataRenderer.SetEnabled(true);
        IsInitialised = true;

        // Applies rigidbody state that arrived while Setup was still waiting.
        if (InitialRigidbodyState != null)
            Movement.SetState(InitialRigidbodyState.Value);
    }

    protected virtual void OnPostSetup()
    {
        transform.localScale = Vector3.one * ScaleAmount;

        //if this is still awake after the forceSleepTimeout, it's probably falling through the map or something, just make it kinematic.
        StartCoroutine(ForceSleepTimer());
    }

    /// <summary>
    /// Runs once, 20 seconds after setup, and does nothing if the object has been deactivated by
    /// then.
    /// </summary>
    private IEnumerator ForceSleepTimer()
    {
        yield return _forceSleepTimeout;
        if (!gameObject.activeInHierarchy)
        {
            yield break;
        }
        if (!Movement.Rigidbody.IsSleeping())
        {
            Movement.Rigidbody.isKinematic = true;
        }
    }

    /// <summary>
    /// Returns the attachment builder's ScaleMultiplier, or 1 when the item has none.
    /// </summary>
    public static float GetWorldItemScaleMultiplier(ItemObject obj)
    {
        var attacher = obj.GetComponentByInterface<ItemComponentWorldItemAttachmentBuilder>();
        var modifier = 1f;
        if (attacher != null)
            modifier = attacher.ScaleMultiplier;
        return modifier;
    }

    /// <summary>
    /// Returns the builder's prefab override, or null when the source has no attachment builder.
    /// </summary>
    public static GameObject GetWorldItemPrefab(IItemComponentObject source)
    {
        var attacher = source.GetComponentByInterface<ItemComponentWorldItemAttachmentBuilder>();
        if (attacher != null)
            return attacher.WorldItemPrefabOverride;
        return null;
    }

    /// <summary>
    /// Dropped at rest with a random rotation.
    /// </summary>
    public static GameObject SpawnWorldItem(ItemObject item, Vector3 position)
    {
        return SpawnWorldItem(item, position, Vector3.zero, UnityEngine.Random.rotation);
    }

    public static GameObject SpawnWorldItem(ItemObject item, Vector3 position, Vector3 velocity, Quaternion rotation, bool forceKinematic = false, bool interactable = true)
    {
        // The default prefab is used unless the item's attachment builder has a non-null override.
        var prefab = Singleton<RuntimeAssetManager>.Instance.RefList.WorldItemPrefab;
        var attacher = item.GetComponentByInterface<ItemComponentWorldItemAttachmentBuilder>();
        if (attacher != null)
        {
            var prefabOverride = attacher.WorldItemPrefabOverride;
            if (prefabOverride != null)
                prefab = prefabOverride.GetComponent<NetworkInstantiateConfig>();
        }
        // The item id passed here is what Setup reads back from networkView.InitialData.
        GameObject worldItem = Singleton<HNetworkManager>.Instance.NetInstantiate(prefab, position, rotation, item.GetItemId(), interactable ? (ushort)65535 : (ushort)0);
        var stateReceiver = worldItem.GetComponentByInterface<IRigidbodyInitialStateReceiver>();
        // Angular velocity is random, up to 3 in length; mass comes from the attachment builder,
        // or DefaultMass (10) when there is none.
        if (stateReceiver != null)
            stateReceiver.SetRigidbodyInitialState(position, velocity, rotation, UnityEngine.Random.insideUnitSphere * 3f, forceKinematic, attacher == null ? DefaultMass : attacher.Mass);
        else
            Debug.LogWarning("Worlditem was missing IRigidbodyInitialStateReceiver: " + worldItem, worldItem);
        var inventory = worldItem.GetComponent<Inventory>();
        if (inventory)
        {
            // Capacity is set to 1 here before the item is given, since the object's Awake may not
            // have run yet.
            inventory.SetCapacity(1);
            inventory.GiveItemServer(item, 0, int.MaxValue, true);
        }
        return worldItem;
    }

    #region Implementation of IRigidbodyInitialStateReceiver

    /// <summary>
    /// Once Setup has finished, the state is applied right away and the stored copy cleared; before
    /// that, it is kept for Setup to apply.
    /// </summary>
    public void SetRigidbodyInitialState(Vector3 position, Vector3 velocity, Quaternion rotation, Vector3 angVel, bool isKinematic, float mass)
    {
        InitialRigidbodyState = new RigidbodyState { Position = position, Velocity = velocity, Rotation = rotation, AngularVelocity = angVel, IsKinematic = isKinematic, Mass = mass, };

        if (IsInitialised)
        {
            Movement.SetState(InitialRigidbodyState.Value);
            InitialRigidbodyState = null;
        }
    }
    #endregion

    #region Implementation of IPreBuildStep
    /// <summary>
    /// Adds every component that Awake and WorldItemUsableServer look up, so the prefab has them
    /// before it is used.
    /// </summary>
    public void OnPrebuild()
    {
        gameObject.GetOrAddComponent<WorldItemUsableServer>();
        gameObject.GetOrAddComponent<DestroyInTime>();
        gameObject.GetOrAddComponent<Inventory>();
        gameObject.GetOrAddComponent<BaseUsableDevice>();
        gameObject.GetOrAddComponent<NetMovementRigidBodyServer>();
        gameObject.GetOrAddComponent<EntityStats>();
    }

    public void OnPostPrebuild()
    {
    }
    #endregion
}
