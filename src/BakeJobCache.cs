/*
 * Static cache of baked meshes looked up by BakeJobKey value equality, with a reverse map from
 * mesh to key, the configurations for each key, and a FIFO queue of added keys used for eviction.
 * AddCache stores a job and counts one reference; GetMesh and RegisterMeshReference add references
 * and DeregisterMeshReference removes them. Once 200 keys are queued, TrimCache destroys
 * unreferenced meshes, oldest first. A seeded empty key mapped to a null mesh answers lookups for
 * jobs with no attachments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[SDKScript(Full=true)]
public class BakeJobCache
{
	/// <summary>
	/// _meshLookup and _configLookup hold the same keys; _keyLookup inverts _meshLookup for added
	/// meshes so that a mesh can reach its key's reference count.
	/// </summary>
	private static readonly Dictionary<BakeJobKey, Mesh>                          _meshLookup;
	private static readonly Dictionary<BakeJobKey, SkinnedMeshAttachmentConfiguration[]> _configLookup;
	private static readonly Dictionary<Mesh, BakeJobKey>                          _keyLookup;

	/// <summary>
	/// Holds every key from AddCache in insertion order; the seeded empty key is never queued, so
	/// trimming cannot remove it.
	/// </summary>
	private static          Queue<BakeJobKey>                                     _keyQueue;
	private const           int                                                   MAX_CACHE_SIZE = 200;

	static BakeJobCache()
	{
		_meshLookup = new Dictionary<BakeJobKey, Mesh>();
		_configLookup = new Dictionary<BakeJobKey, SkinnedMeshAttachmentConfiguration[]>();
		_keyLookup = new Dictionary<Mesh, BakeJobKey>();
		_keyQueue = new Queue<BakeJobKey>(MAX_CACHE_SIZE);

		// Teardown is subscribed only if a GameManager exists when this type is first used;
		// otherwise the cache is not cleared on disconnect.
		if (GameManager.HasInstance())
		{
			GameManager.Instance.OnDisconnectedFromServer += Teardown;
		}
		
		InitializeEmptyJobCache();
	}

	/// <summary>
	/// Destroys the cached meshes and clears the maps and queue on disconnect, then seeds the
	/// empty entry again.
	/// </summary>
	private static void Teardown()
	{
		foreach (var _cachedMesh in _meshLookup.Values)
		{
			if (_cachedMesh != null)
			{
				UnityEngine.Object.Destroy(_cachedMesh);
			}
		}

		_keyQueue.Clear();
		_meshLookup.Clear();
		_keyLookup.Clear();
		_configLookup.Clear();
		
		// Clearing removed the seeded entry, so it is added again to keep HasCache true for an
		// empty key.
		InitializeEmptyJobCache();
	}

	private static void InitializeEmptyJobCache()
	{
		// A new key has no attachments and no UV overrides, so by BakeJobKey.Equals it matches any
		// such key; GetMesh returns null and GetConfigRefs an empty array for it.
		var _key = new BakeJobKey();
		_meshLookup.Add(_key, null);
		_configLookup.Add(_key, new SkinnedMeshAttachmentConfiguration[0]);
	}

	public static void AddCache(BakeJob job)
	{
		// Precondition: the key is not cached yet and TargetMesh is not null, because
		// Dictionary.Add throws on a duplicate or null key.
		var _key = job.Key;
		var _mesh = job.TargetMesh;
		
		// Trimming before the add keeps the queue at 200 while unreferenced keys exist; with 200
		// queued and one unreferenced, trimming frees that one and the add brings the count back
		// to 200.
		if(_keyQueue.Count >= MAX_CACHE_SIZE)
		{
			TrimCache();
		}

		_meshLookup.Add(_key, _mesh);
		_keyLookup.Add(_mesh, _key);
		_keyQueue.Enqueue(_key);
		_configLookup.Add(_key, job.Configs.Keys.ToArray());

		// The job that built the mesh holds the first reference.
		_key.ReferenceCount += 1;
	}

	private static void RemoveCache(BakeJobKey key)
	{
		Mesh _targetMesh;

		// Keys that are not cached are ignored. A removed key is cleared and returned to the pool,
		// so callers must not keep using it.
		if(_meshLookup.TryGetValue(key, out _targetMesh))
		{
			_meshLookup.Remove(key);
			_keyLookup.Remove(_targetMesh);
			_configLookup.Remove(key);

			UnityEngine.Object.Destroy(_targetMesh);

			key.Clear();
			ClassInstancePool.Instance.ReleaseInstance(key);
		}
	}

	public static bool HasCache(BakeJobKey key)
	{
		return _meshLookup.ContainsKey(key);
	}

	public static SkinnedMeshAttachmentConfiguration[] GetConfigRefs(BakeJobKey key)
	{
		return _configLookup[key];
	}

	public static Mesh GetMesh(BakeJobKey key)
	{
		// Only a non-null mesh is counted, so the empty key's null mesh is not tracked; a key that
		// is not cached makes the indexer throw KeyNotFoundException.
		Mesh _mesh = _meshLookup[key];

		if(_mesh != null)
		{
			RegisterMeshReference(_mesh);
		}

		return _meshLookup[key];
	}

	/// <summary>
	/// The enumerator walks the live map; adding or removing entries during the walk makes MoveNext
	/// throw.
	/// </summary>
	public static Dictionary<BakeJobKey, Mesh>.Enumerator GetMeshEnumerator()
	{
		return _meshLookup.GetEnumerator();
	}

	public static void RegisterMeshReference(Mesh mesh)
	{
		BakeJobKey _key;

		if (mesh == null || !_keyLookup.TryGetValue(mesh, out _key))
		{
			Debug.LogWarning($"Couldn't register mesh {(mesh != null ? mesh.name : "null")}");
			return;
		}

		_key.ReferenceCount += 1;
	}

	public static void DeregisterMeshReference(Mesh mesh)
	{
		if (mesh == null)
		{
			return;
		}

		BakeJobKey _key;

		if (!_keyLookup.TryGetValue(mesh, out _key))
		{
			// A miss is reported only while the client is playing; in other states it stays
			// silent.
			if (GameManager.HasInstance() && GameManager.Instance.GameState == EGameState.ClientPlaying)
			{
				Debug.LogWarning($"Couldn't deregister mesh {mesh.name}");
			}
			return;
		}

		_key.ReferenceCount -= 1;
	}

	public static long GetSize()
	{
		// Sums the runtime memory in bytes of the non-null meshes; any exception is logged and the
		// method returns 0.
		try
		{
			var _enumerator = _meshLookup.GetEnumerator();
			var _size = 0L;

			while (_enumerator.MoveNext())
			{
				if (_enumerator.Current.Value == null)
				{
					continue;
				}

				_size += UnityEngine.Profiling.Profiler.GetRuntimeMemorySizeLong(_enumerator.Current.Value);
			}

			return _size;
		}
		catch(Exception ex)
		{
			Debug.LogError("error occured in GetSize()\n" + ex);
			return 0;
		}
	}

	private static void TrimCache()
	{
		int count = 0;

		// Loops until one slot is free (199 keys). Referenced keys go to the back, so scanning
		// moves on through the older keys.
		while (_keyQueue.Count > (MAX_CACHE_SIZE - 1))
		{
			BakeJobKey _key = _keyQueue.Dequeue();

			if(_key.ReferenceCount < 1)
			{
				RemoveCache(_key);
			}
			else
			{
				_keyQueue.Enqueue(_key);
			}

			count++;

			// If every key is referenced, each key cycles through once and the loop stops after
			// 201 passes with the queue still at 200; AddCache then adds the 201st key.
			if(count > MAX_CACHE_SIZE)
			{
				// Something went wrong somewhere, but we don't want to lock up clients.
				break;
			}
		}
	}
}
