/*
 * Produces item icon textures for consumers and caches them by size, bake buffer with its
 * generation, and quality. A request that hits the cache is answered at once; otherwise the
 * consumer is queued. ProcessQueue, stepped once per LateUpdate while the game state allows it,
 * bakes display data through the display data manager, renders it with the icon camera into a
 * render texture and calls back. Items without usable display data get a fallback icon, cached per
 * size. Released bake buffers, item updates and game resets drop the matching cache or queue
 * entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PathologicalGames;
using Steamworks;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class ItemRenderManager : Singleton<ItemRenderManager>
{
	/// <summary>
	/// Keys built from the same buffer hash alike whatever its Generation, but Equals also compares
	/// Generation. After a buffer's Generation changes, a new key lands in the same hash bucket yet
	/// misses the old entry, so the icon is rendered again.
	/// </summary>
	private struct RenderKey
	{
		public int Width;

		public int Height;

		public ItemDisplayDataManager.BakeBuffer BakeBuffer;

		public int BakeBufferGeneration;

		public EIconQuality Quality;

		public RenderKey(ItemDisplayDataManager.BakeBuffer bakeBuffer, int width, int height, EIconQuality quality)
		{
			BakeBuffer = bakeBuffer;
			Width = width;
			Height = height;
			Quality = quality;
			// -1 marks a key built without a buffer, as fallback keys are; default(RenderKey)
			// carries 0 instead.
			BakeBufferGeneration = ((bakeBuffer == null) ? (-1) : bakeBuffer.Generation);
		}

		private bool Equals(RenderKey other)
		{
			// Buffers are matched by hash code rather than by reference, and two null buffers
			// count as equal.
			return Width == other.Width && Height == other.Height && ((BakeBuffer != null && other.BakeBuffer != null && BakeBuffer.GetHashCode() == other.BakeBuffer.GetHashCode()) || (BakeBuffer == null && other.BakeBuffer == null)) && BakeBufferGeneration == other.BakeBufferGeneration && Quality == other.Quality;
		}

		public override int GetHashCode()
		{
			int hash = Width;
			hash = (hash * 397) ^ Height;
			hash = (hash * 397) ^ ((BakeBuffer != null) ? BakeBuffer.GetHashCode() : 0);
			return (hash * 397) ^ (int)Quality;
		}

		public override bool Equals(object obj)
		{
			if (object.ReferenceEquals(null, obj))
			{
				return false;
			}
			return obj is RenderKey && Equals((RenderKey)obj);
		}

		public override string ToString()
		{
			return string.Format("({0}x{1})[{2}]: {3}", Width, Height, Quality, BakeBuffer);
		}
	}

	public class ItemRenderInfo
	{
		public RenderTexture Texture;

		public Texture Fallback;
	}

	private class RenderQueueItem
	{
		public IItemRenderConsumer Consumer;

		public OnRenderReceivedDelegate OnRenderAction;

		public ItemRenderInfo RenderInfo;
	}

	public delegate void OnRenderReceivedDelegate(ItemRenderInfo info);

	public static bool IsDebug;
	public ItemIconRenderCamera RenderCamera;

	public FilterMode FilterMode;

	public int CacheSize = 500;
	public const int IconLayer = 8;

	public int FrameBudget = 10;

	protected ItemDisplayDataManager DisplayDataManager;

	private Dictionary<RenderKey, ItemRenderInfo> _fallbackCache = new Dictionary<RenderKey, ItemRenderInfo>();

	/// <summary>
	/// Bounded by CacheSize; OnCacheItemRemoved, given to it in Awake, destroys the render texture
	/// of a removed entry.
	/// </summary>
	private LimitedDictionary<RenderKey, ItemRenderInfo> _textureCache;

	/// <summary>
	/// Pending jobs, also looked up and removed by their consumer.
	/// </summary>
	private LinkedListQueue<RenderQueueItem, IItemRenderConsumer> _itemRenderQueue = new LinkedListQueue<RenderQueueItem, IItemRenderConsumer>();

	private IEnumerator _queueCoroutine;

	private ItemDisplayDataRenderer _renderDummy;

	/// <summary>
	/// Producers whose bake gave no usable data. Once a producer is listed here, a later job whose
	/// key still has no buffer goes straight to the fallback icon.
	/// </summary>
	private HashSet<IItemComponentObject> _defaultIconObjects = new HashSet<IItemComponentObject>();

	/// <summary>
	/// Records which keys were rendered from each bake buffer, so NotifyBufferRelease can drop all
	/// of them at once.
	/// </summary>
	private Dictionary<ItemDisplayDataManager.BakeBuffer, List<RenderKey>> _bufferKeyMapping = new Dictionary<ItemDisplayDataManager.BakeBuffer, List<RenderKey>>();

	/// <summary>
	/// Set only by game state changes, so the queue is not processed before the first change to a
	/// ready, playing or hosting state.
	/// </summary>
	private bool _enabled;

	private static void OnCacheItemRemoved(RenderKey key, ItemRenderInfo value)
	{
		if ((bool)value.Texture)
		{
			UnityEngine.Object.Destroy(value.Texture);
		}
	}

	public override void Awake()
	{
		base.Awake();
		_textureCache = new LimitedDictionary<RenderKey, ItemRenderInfo>(CacheSize, OnCacheItemRemoved);
		_renderDummy = new GameObject("RenderDummy").AddComponent<ItemDisplayDataRenderer>();
		_renderDummy.transform.SetParent(base.transform);
		_renderDummy.InitializeSubRenderer += InitializeDummy;
		_renderDummy.gameObject.layer = IconLayer;
		DisplayDataManager = Singleton<ItemDisplayDataManager>.Instance;
		_queueCoroutine = ProcessQueue();
		Singleton<GameManager>.Instance.OnGameReset += OnGameReset;
		Singleton<GameManager>.Instance.OnGameStateChange = (GameManager.GameStateChangeEvent)Delegate.Combine(Singleton<GameManager>.Instance.OnGameStateChange, new GameManager.GameStateChangeEvent(OnGameStateChange));
		Singleton<GlobalItemManager>.Instance.OnItemUpdated += OnItemUpdated;
	}

	private void OnGameStateChange(EGameState oldState, EGameState newState)
	{
		_enabled = newState == EGameState.ClientReady || newState == EGameState.ClientPlaying || newState == EGameState.Hosting;
	}

	private void OnItemUpdated(ItemObject item)
	{
		// Dropping the item from the default-icon set lets its next render try a real bake again.
		// Then the queued job whose consumer draws on this item is removed; only the first match
		// is removed, and the loop ends right after it.
		_defaultIconObjects.Remove(item);
		IEnumerator<RenderQueueItem> queueEntries = _itemRenderQueue.GetEnumerator();
		while (queueEntries.MoveNext())
		{
			IItemRenderConsumer key = queueEntries.Current.Consumer;
			if ((object)item != key.GetComponentSource())
			{
				continue;
			}
			if (!_itemRenderQueue.Remove(key))
			{
				Debug.LogError("Failed to remove in progress item render job?");
			}
			break;
		}
	}

	public void LateUpdate()
	{
		if (!_enabled)
		{
			return;
		}
		// The coroutine is stepped here by hand rather than started, so each MoveNext runs to the
		// next yield and a yielded WaitForEndOfFrame is never waited on. If the enumerator ends,
		// as after the 60-step timeout in ProcessQueue, an error is logged and a new enumerator is
		// made.
		if (_queueCoroutine == null || !_queueCoroutine.MoveNext())
		{
			Debug.LogError("ItemRenderManager Queue Coroutine became null!");
			_queueCoroutine = ProcessQueue();
		}
		if (IsDebug)
		{
			DebugHelper.Dump($"ItemRenderManager: Q[{GetQueueSize()}] C[{GetCacheSize()}]", 6165423, DebugLoggingLevel.High);
		}
	}

	private void OnGameReset()
	{
		_itemRenderQueue.Clear();
		_textureCache.Clear();
		_defaultIconObjects.Clear();
		_bufferKeyMapping.Clear();
		// Fallback textures live outside the limited cache, so they are destroyed here before
		// their dictionary is cleared.
		foreach (KeyValuePair<RenderKey, ItemRenderInfo> item in _fallbackCache)
		{
			UnityEngine.Object.Destroy(item.Value.Texture);
		}
		_fallbackCache.Clear();
		_renderDummy.ClearSubDummies();
	}

	private EIconQuality GetCurrentQualityLevel()
	{
		// Always Ultra, so the Quality part of every key built here is the same.
		return EIconQuality.Ultra;
	}

	private void InitializeDummy(ItemDisplayDataSubRenderer dummy)
	{
		dummy.gameObject.layer = IconLayer;
	}

	public string GetRenderKeyString(IItemRenderConsumer consumer)
	{
		return GenerateRenderKey(consumer).ToString();
	}

	private RenderKey GenerateRenderKey(IItemRenderConsumer consumer)
	{
		// A null consumer or source yields default(RenderKey), which has no buffer. Item objects
		// are looked up in the InHands pose context and other sources in the Icon context, the
		// same choice ProcessQueue bakes with.
		if (consumer == null)
		{
			return default(RenderKey);
		}
		IItemComponentObject componentSource = consumer.GetComponentSource();
		if (componentSource == null)
		{
			return default(RenderKey);
		}
		int itemRenderWidth = consumer.GetItemRenderWidth();
		int itemRenderHeight = consumer.GetItemRenderHeight();
		ItemDisplayDataManager.BakeBuffer bakeBuffer = DisplayDataManager.GetBufferKeyForObject(componentSource, (componentSource is ItemObject) ? EPoseContext.InHands : EPoseContext.Icon, new Coord(itemRenderWidth, itemRenderHeight).Reduce());
		EIconQuality currentQualityLevel = GetCurrentQualityLevel();
		return new RenderKey(bakeBuffer, itemRenderWidth, itemRenderHeight, currentQualityLevel);
	}

	public void RequestItemRender(IItemRenderConsumer consumer, [JetBrains.Annotations.NotNull] OnRenderReceivedDelegate onRender)
	{
		IItemComponentObject componentSource = consumer.GetComponentSource();
		if (componentSource == null)
		{
			return;
		}
		ItemRenderInfo result;
		// A cache hit calls back synchronously, inside this call.
		if (_textureCache.TryGetValue(GenerateRenderKey(consumer), out result))
		{
			onRender(result);
			return;
		}
		// A consumer that is already queued is not queued again; the callback passed this time is
		// dropped, and the queued one is used.
		if (!_itemRenderQueue.Contains(consumer))
		{
			_itemRenderQueue.Enqueue(new RenderQueueItem
			{
				RenderInfo = result,
				Consumer = consumer,
				OnRenderAction = onRender
			}, consumer);
		}
	}

	public IEnumerator ProcessQueue()
	{
		WaitForEndOfFrame waiter = new WaitForEndOfFrame();
		ItemDisplayDataManager.DisplayDataBakeJob displayDataJob = new ItemDisplayDataManager.DisplayDataBakeJob();
		while (true)
		{
			// An empty queue costs one step per frame; a non-empty queue yields once more before
			// rendering begins.
			if (_itemRenderQueue.Count == 0)
			{
				yield return waiter;
				continue;
			}
			yield return waiter;
			int counter = 0;
			// Only finished renders increase counter; cache hits, skipped jobs and fallbacks do
			// not. So with FrameBudget 10, one step may handle more than ten jobs.
			while (counter < FrameBudget && _itemRenderQueue.Count > 0)
			{
				RenderQueueItem queueItem = _itemRenderQueue.Dequeue();
				IItemRenderConsumer consumer = queueItem.Consumer;
				IItemComponentObject producer = consumer.GetComponentSource();
				if (producer == null)
				{
					continue;
				}
				RenderKey key = GenerateRenderKey(consumer);
				if (_textureCache.TryGetValue(key, out var renderInfo))
				{
					queueItem.OnRenderAction(renderInfo);
					continue;
				}
				int renderWidth = consumer.GetItemRenderWidth();
				int renderHeight = consumer.GetItemRenderHeight();
				if (renderWidth == 0 || renderHeight == 0)
				{
					Debug.Log("Requested zero size render (in queue)! " + consumer);
					yield return null;
				}
				displayDataJob.SetData(producer, (!(producer is ItemObject)) ? EPoseContext.Icon : EPoseContext.InHands, new Coord(renderWidth, renderHeight).Reduce());
				ItemDisplayDataManager.DisplayDataBakeJob jobActual = DisplayDataManager.RequestItemDisplayData(displayDataJob);
				// Counts steps, not time. After 60 steps without a finished bake the coroutine
				// ends, the dequeued job gets no callback, and LateUpdate replaces the coroutine.
				int jobFrameCount = 0;
				while (!jobActual.Finished)
				{
					jobFrameCount++;
					if (jobFrameCount > 60)
					{
						Debug.LogWarning("Taking an abnormally long time to render an icon...");
						yield break;
					}
					yield return null;
				}
				// Rebuilt after the bake, so the key carries the buffer and generation as they
				// stand now rather than as they stood before the job.
				key = GenerateRenderKey(consumer);
				// There are three outcomes. A producer already known to lack data gets the
				// fallback. Empty output, a missing buffer or a missing pose marks the producer
				// and also gets the fallback. Otherwise the data is rendered, cached and indexed
				// by buffer.
				if (_defaultIconObjects.Contains(producer) && key.BakeBuffer == null)
				{
					queueItem.OnRenderAction(GetFallbackItemIcon(producer, renderWidth, renderHeight));
				}
				else if (jobActual.OutputBuffer.IsNullOrEmpty() || key.BakeBuffer == null || jobActual.BakeBuffer.Pose == null)
				{
					jobActual.OutputBuffer.Clear();
					_defaultIconObjects.Add(producer);
					queueItem.OnRenderAction(GetFallbackItemIcon(producer, renderWidth, renderHeight));
				}
				else
				{
					ItemRenderInfo itemRenderInfo = queueItem.RenderInfo ?? new ItemRenderInfo();
					itemRenderInfo.Texture = RenderItem(renderWidth, renderHeight, itemRenderInfo.Texture, jobActual.OutputBuffer, jobActual.BakeBuffer.Pose);
					if (!(itemRenderInfo.Texture == null))
					{
						if (!_textureCache.AddOrSet(key, itemRenderInfo))
						{
							Debug.LogError("Error adding item to cache!");
						}
						if (!_bufferKeyMapping.TryGetValue(key.BakeBuffer, out var value))
						{
							value = new List<RenderKey>();
							_bufferKeyMapping[key.BakeBuffer] = value;
						}
						if (!value.Contains(key))
						{
							value.Add(key);
						}
						queueItem.OnRenderAction(itemRenderInfo);
						counter++;
					}
					else
					{
						Debug.LogWarning("Rendered fallback for icon, but this shouldn't really be null?");
						queueItem.OnRenderAction(GetFallbackItemIcon(producer, renderWidth, renderHeight));
					}
				}
			}
			base.gameObject.hideFlags = HideFlags.DontSaveInBuild;
		}
	}

	private RenderTexture GetNewRenderTexture(int width, int height)
	{
		// Uses a 16-bit depth buffer, half-float ARGB channels and the manager's FilterMode.
		RenderTexture renderTexture = new RenderTexture(width, height, 16, RenderTextureFormat.ARGBHalf);
		renderTexture.filterMode = FilterMode;
		return renderTexture;
	}

	private RenderTexture RenderItem(int width, int height, RenderTexture tex, List<ItemDisplayData> displayData, ItemPoseData pose)
	{
		// A null key means the dummy reports nothing to keep alive for these one-off renders.
		_renderDummy.SetData(null, displayData);
		pose.CamState.Apply(RenderCamera.Camera);
		if (pose.ZoomToBounds)
		{
			ItemPose.Zoom(RenderCamera.Camera, _renderDummy.GetBounds(), pose.ZoomParams);
		}
		if (tex == null)
		{
			tex = GetNewRenderTexture(width, height);
			if (tex.width != width || tex.height != height)
			{
				Debug.LogError(string.Format("Size was unexpected? Wanted {0}x{1}, got {2}x{3}", width, height, tex.width, tex.height));
			}
		}
		// The active render texture is cleared for the render and put back afterwards, so the
		// caller's active target is left as it was.
		RenderTexture active = RenderTexture.active;
		RenderTexture.active = null;
		RenderCamera.WarmUp(pose);
		RenderCamera.Camera.targetTexture = tex;
		// The aspect follows the requested size, so 128x64 gives 2.0; TearDown resets it.
		RenderCamera.Camera.aspect = (float)width / (float)height;
		RenderCamera.Camera.Render();
		RenderCamera.Camera.targetTexture = null;
		RenderCamera.TearDown();
		RenderTexture.active = active;
		if (tex.width != width || tex.height != height)
		{
			Debug.LogError(string.Format("Size was unexpected POST RENDER? Wanted {0}x{1}, got {2}x{3}", width, height, tex.width, tex.height));
		}
		return tex;
	}

	private ItemRenderInfo GetFallbackItemIcon(IItemComponentObject producer, int width, int height)
	{
		ItemComponentIconAttachmentBuilder iconBuilder = producer.GetComponentByInterface<ItemComponentIconAttachmentBuilder>();
		// An item's own fallback texture is returned without being cached, so a game reset never
		// destroys it.
		if (iconBuilder != null)
		{
			Texture fallback = iconBuilder.Fallback;
			if (fallback != null)
			{
				return new ItemRenderInfo
				{
					Fallback = fallback
				};
			}
		}
		RenderKey key = new RenderKey(null, width, height, GetCurrentQualityLevel());
		// Otherwise the default icon data is rendered once for each width, height and quality, and
		// the result is kept until the next game reset.
		if (!_fallbackCache.TryGetValue(key, out ItemRenderInfo value))
		{
			_renderDummy.SetData(null, Singleton<RuntimeAssetManager>.Instance.RefList.UIBuilder.DefaultIconData);
			ItemPoseData fallbackIconPose = ItemDisplayDataManager.GetFallbackIconPose(new Coord(width, height).Reduce(), null);
			fallbackIconPose.CamState.Apply(RenderCamera.Camera);
			if (fallbackIconPose.ZoomToBounds)
			{
				ItemPose.Zoom(RenderCamera.Camera, _renderDummy.GetBounds(), fallbackIconPose.ZoomParams);
			}
			RenderTexture newRenderTexture = GetNewRenderTexture(width, height);
			newRenderTexture.name = "FallbackIcon";
			RenderCamera.Camera.targetTexture = newRenderTexture;
			RenderCamera.WarmUp(fallbackIconPose);
			RenderCamera.Camera.Render();
			RenderCamera.TearDown();
			RenderCamera.Camera.targetTexture = null;
			ItemRenderInfo itemRenderInfo = new ItemRenderInfo();
			itemRenderInfo.Texture = newRenderTexture;
			value = itemRenderInfo;
			_fallbackCache.Add(key, value);
		}
		return value;
	}

	public bool KeepAlive(IItemRenderConsumer consumer)
	{
		// Returns false when the consumer's key has no bake buffer. Otherwise it refreshes the
		// buffer with the display data manager and returns the cache's KeepAlive result for the
		// key.
		RenderKey key = GenerateRenderKey(consumer);
		if (key.BakeBuffer != null)
		{
			DisplayDataManager.KeepAlive(key.BakeBuffer);
			return _textureCache.KeepAlive(key);
		}
		return false;
	}

	public int GetQueueSize()
	{
		return _itemRenderQueue?.Count ?? 0;
	}

	public int GetCacheSize()
	{
		return _textureCache?.Count ?? 0;
	}

	public void NotifyBufferRelease(ItemDisplayDataManager.BakeBuffer buffer)
	{
		// A buffer that no icon was rendered from has no entry, so releasing it changes nothing.
		if (!_bufferKeyMapping.TryGetValue(buffer, out var value))
		{
			return;
		}
		for (int i = 0; i < value.Count; i++)
		{
			_textureCache.Remove(value[i]);
		}
		_bufferKeyMapping.Remove(buffer);
	}
}
