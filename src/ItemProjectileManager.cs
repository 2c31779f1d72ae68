/*
 * Shows an item's baked display data on this object and scales it. SetItem stores a hand-written
 * enumerator that Update steps once per frame. The enumerator waits for the item to be
 * deserialized, submits a bake job and polls until it finishes or dies. It then gives the renderer
 * either the result or the manager's default data, applies the world-item scale and enables
 * rendering. OnDisable cancels a job still in flight and releases the bake buffer.
 */
using System.Collections;
using UnityEngine;

public class ItemProjectileManager : HurtMonoBehavior
{
    public ItemObject CurrentItem;

    protected ItemDisplayDataRenderer DisplayDataRenderer;

    protected float Scale = 1.0f;

    /// <summary>
    /// _bakeJob is the reusable request; _jobActual is the handle the manager returns. It is
    /// non-null only while a bake is pending, which OnDisable relies on to decide whether to
    /// cancel.
    /// </summary>
    private ItemDisplayDataManager.DisplayDataBakeJob _jobActual;
    private ItemDisplayDataManager.DisplayDataBakeJob _bakeJob = new ItemDisplayDataManager.DisplayDataBakeJob();
    private IEnumerator _setupEnumerator;

    public void Awake()
    {
        Initialise();
    }

    public virtual void Initialise()
    {
        DisplayDataRenderer = gameObject.GetOrAddComponent<ItemDisplayDataRenderer>();
        DisplayDataRenderer.InitializeSubRenderer += InitializeDummy;
        DisplayDataRenderer.HasCollider = false;
        DisplayDataRenderer.Center = true;
    }

    protected void InitializeDummy(ItemDisplayDataSubRenderer dummy)
    {
        dummy.gameObject.layer = 13;
    }
    
    public void SetItem(ItemObject item)
    {
        CurrentItem = item;
        // Calling SetItem again replaces the enumerator, so an earlier load is simply no longer
        // advanced.
        _setupEnumerator = LoadItemAsync(item);
    }

    public void Update()
    {
        // we don't use a coroutine as requesting an async load needs to happen in the same frame
        if (_setupEnumerator != null && !_setupEnumerator.MoveNext())
        {
            _setupEnumerator = null;
        }
    }

    private IEnumerator LoadItemAsync(ItemObject item)
    {
        while (!item.IsDeserialized())
        {
            yield return null;
        }
        ItemDisplayDataManager manager = ItemDisplayDataManager.Instance;
        IItemComponentObject source = item;
        // Items without a unique appearance are baked from their Generator instead of from the
        // item itself.
        if (!item.HasUniqueAppearance())
        {
            source = item.Generator;
        }
        _bakeJob.SetData(source, EPoseContext.WorldItem, Coord.One);
        _jobActual = manager.RequestItemDisplayData(_bakeJob);
        while (!_jobActual.Finished)
        {
            if (!manager.JobIsAlive(_jobActual))
            {
                Debug.LogError("ItemDisplayDataManager.DisplayDataBakeJob died somehow!");
                // On a dead job the loop exits early, and the output check below chooses between
                // the default data and whatever buffer exists.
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
        // The scale is applied by OnPostSetup, which subclasses can override, and rendering is
        // switched on only after it.
        Scale = WorldItemServer.GetWorldItemScaleMultiplier(item);
        OnPostSetup();
        DisplayDataRenderer.SetEnabled(true);
    }
    
    public virtual void OnPostSetup()
    {
        transform.localScale = Vector3.one * Scale;
    }

    public void OnDisable()
    {
        // We might get disabled while the job is still in flight, need to cancel it
        if (_jobActual != null && _jobActual.BakeBuffer != null && !_jobActual.Finished
            && !ItemDisplayDataManager.Instance.CancelItemDisplayDataRequest(_jobActual))
        {
            Debug.LogError("Failed to correctly cancel ItemDisplayDataManager job?");
        }
        StopAllCoroutines();
        _bakeJob.BakeBuffer = null; // ensures OutputBuffer doesn't stay locked
        DisplayDataRenderer.SetEnabled(false);
    }
}
