/*
 * Client-side view of a networked world item. OnNetInstantiate reads an item ID and a
 * device-enabled flag from the network view's initial data, then starts a coroutine. The coroutine
 * waits for the item to exist and be deserialized, re-requesting it at most every half second. It
 * then bakes the display data and enables the renderer at the world-item scale. OnNetDestroy
 * cancels an unfinished bake, and OnPrebuild adds the rigidbody, proxy movement and usable-device
 * components ahead of time.
 */
using System.Collections;
using UnityEngine;
using uLink;

[SDKScript(Full = true)]
public class WorldItemClient : HurtMonoBehavior, IPreBuildStep
{
    public int CurrentItemId;

    protected ItemDisplayDataRenderer DisplayDataRenderer;
    protected Rigidbody Rigidbody;
    protected Coroutine LoadItemAsyncRoutine;

    protected float Scale = 1.0f;
    public float MinSize = 0.2f;

    private ItemDisplayDataManager.DisplayDataBakeJob _jobActual;
    private ItemDisplayDataManager.DisplayDataBakeJob _bakeJob = new ItemDisplayDataManager.DisplayDataBakeJob();
    /// <summary>
    /// Time of the last item request; it is set when instantiation starts, so the first re-request
    /// waits 0.5 s.
    /// </summary>
    private float _lastItemRequest;

    protected void Awake()
    {
        Initialise();
    }

    public virtual void Initialise()
    {
        DisplayDataRenderer = gameObject.AddComponent<ItemDisplayDataRenderer>();
        DisplayDataRenderer.InitializeSubRenderer += InitializeDummy;
        // Colliders are enabled here, and InitializeDummy points each dummy's UsableRedirectClient
        // at this object.
        DisplayDataRenderer.HasCollider = true;
        DisplayDataRenderer.Center = true;
    }

    protected void InitializeDummy(ItemDisplayDataSubRenderer dummy)
    {
        UsableRedirectClient client = dummy.gameObject.GetOrAddComponent<UsableRedirectClient>();
        client.Target = this.gameObject;
        dummy.gameObject.layer = 13;
    }

    protected void OnNetInstantiate()
    {
        int initialData = networkView.InitialData;
        // Any InitialDataPlus above zero enables the usable device; zero or a negative value
        // leaves it disabled.
        bool deviceEnabled = networkView.InitialDataPlus > 0;

        var usableDevice = gameObject.GetOrAddComponent<BaseUsableDeviceClient>();
        usableDevice.enabled = deviceEnabled;

        _lastItemRequest = Time.time;
        CurrentItemId = initialData;
        transform.localScale = Vector3.one;
        // A repeated instantiation stops the earlier load so that it does not keep running
        // alongside the new one.
        if (LoadItemAsyncRoutine != null)
        {
            StopCoroutine(LoadItemAsyncRoutine);
        }
        LoadItemAsyncRoutine = StartCoroutine(LoadItemAsync(initialData));
    }

    private IEnumerator LoadItemAsync(int itemID)
    {
        ItemObject item;
        while (true)
        {
            item = GlobalItemManager.Instance.GetItemWithoutDummy(itemID, false);
            if (item != null && item.IsDeserialized())
            {
                break;
            }

            // Example: with instantiation at time 10.0, the first re-request fires on the first
            // frame after 10.5, then again after each further 0.5 s while the item is still
            // missing.
            if (Time.time - _lastItemRequest > 0.5f)
            {
                GlobalItemManager.Instance.RegisterMissingItem(itemID);
                _lastItemRequest = Time.time;
                Debug.Log("Grounditem didn't get item sync, re-requesting...");
            }

            yield return null;
        }

        IItemComponentObject source = item;
        if (!item.HasUniqueAppearance())
        {
            source = item.Generator;
        }

        ItemDisplayDataManager manager = ItemDisplayDataManager.Instance;
        _bakeJob.SetData(source, EPoseContext.WorldItem, Coord.One);
        _jobActual = manager.RequestItemDisplayData(_bakeJob);
        while (!_jobActual.Finished)
        {
            if (!manager.JobIsAlive(_jobActual))
            {
                Debug.LogError("ItemDisplayDataManager.DisplayDataBakeJob died somehow!");
                break;
            }
            yield return null;
        }
        if (_jobActual.OutputBuffer.IsNullOrEmpty())
        {
            DisplayDataRenderer.SetData(null, manager.DefaultDisplayData);
        }
        else
        {
            DisplayDataRenderer.SetData(_jobActual.BakeBuffer, _jobActual.OutputBuffer);
        }
        _jobActual = null;
        Scale = WorldItemServer.GetWorldItemScaleMultiplier(item);
        // The handle is cleared once loading completes, so a later OnNetInstantiate does not try
        // to stop a finished coroutine.
        LoadItemAsyncRoutine = null;
        OnPostSetup();
        DisplayDataRenderer.SetEnabled(true);
    }

    public virtual void OnPostSetup()
    {
        transform.localScale = Vector3.one * Scale;
    }

    public void OnNetDestroy()
    {
        // We might get disabled while the job is still in flight, need to cancel it
        if (_jobActual != null && _jobActual.BakeBuffer != null && !_jobActual.Finished
            && !ItemDisplayDataManager.Instance.CancelItemDisplayDataRequest(_jobActual))
        {
            Debug.LogError("Failed to correctly cancel ItemDisplayDataManager job?");
        }
        _bakeJob.BakeBuffer = null; // ensures OutputBuffer doesn't stay locked
        DisplayDataRenderer.SetEnabled(false);
    }

    public void OnPrebuild()
    {
        var rb = gameObject.GetOrAddComponent<Rigidbody>();
        rb.isKinematic = true;
        gameObject.GetOrAddComponent<NetMovementRigidBodyProxy>();
        gameObject.GetOrAddComponent<BaseUsableDeviceClient>();
    }

    public void OnPostPrebuild()
    {
    }
}
