/*
 * Bakes combined meshes for render consumers on one background thread, reusing a fixed pool of
 * MeshData buffers. A job made by CreateJob is filled by the caller and passed to SubmitJob.
 * SubmitJob either serves it at once from BakeJobCache or queues it and wakes the bake thread. The
 * thread pairs each queued job with a free MeshData, adds every config to it, and hands the job to
 * DispatchJob through Loom's main-thread dispatch. DispatchJob writes or reuses the mesh, notifies
 * the consumer and returns the job, key and MeshData to their pools. Where two locks are held, the
 * pool lock is taken inside the queue lock, and the queue lock inside the sleep lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Frankfort.Threading;
using UnityEngine;
using UnityEngine.Profiling;

[SDKScriptAttribute(Full = true)]
public static class MeshCombiner
{
	/// <summary>
	/// MeshData handed out by TryGetData and not yet given back by DispatchJob.
	/// </summary>
	private static HashSet<MeshData> _dataInUse;

	private static Queue<MeshData> _availableData;

	private static object _dataPoolLock;

	private static Queue<BakeJob> _bakeJobs;

	private static object _jobQueueLock;

	/// <summary>
	/// True while the bake thread waits on _sleepLock. SubmitJob clears it, and the loop sets it
	/// again before each wait.
	/// </summary>
	private static bool _sleeping;

	private static object _sleepLock;

	public static Thread BakeThread;

	private const int DATA_POOL_SIZE = 10;

	private const int VERT_PREALLOC = 20000;

	private const int SUBMESH_PREALLOC = 5;

	static MeshCombiner()
	{
		// Outside play mode every field stays null, which is why the count getters below check for
		// null and return 0.
		if (!Application.isPlaying)
		{
			return;
		}
		_dataInUse = new HashSet<MeshData>();
		_dataPoolLock = new object();
		_jobQueueLock = new object();
		_sleepLock = new object();
		_availableData = new Queue<MeshData>();
		_bakeJobs = new Queue<BakeJob>();
		// The pool is filled once with ten MeshData and never grows, so at most ten jobs hold data
		// at the same time.
		for (int i = 0; i < DATA_POOL_SIZE; i++)
		{
			_availableData.Enqueue(new MeshData(VERT_PREALLOC, SUBMESH_PREALLOC));
		}
	}

	/// <summary>
	/// Loops forever on the bake thread. Each pass takes at most one job, and only when a MeshData
	/// is free. Otherwise the job stays queued, and because the queue is not empty the thread skips
	/// the wait and retries on the next pass.
	/// </summary>
	private static void ThreadedBakeJobLoop()
	{
		while (true)
		{
			try
			{
				BakeJob job = null;
				MeshData data = null;
				lock (_jobQueueLock)
				{
					if (_bakeJobs.Count > 0)
					{
						// Taking the pool lock inside the queue lock means a job leaves the queue
						// only together with the data it will fill.
						lock (_dataPoolLock)
						{
							data = TryGetData();
							if (data != null)
							{
								job = _bakeJobs.Dequeue();
								job.Data = data;
								job.Data.JobConsumer = job.Consumer;
							}
						}
					}
				}
				if (job != null)
				{
					// A config with no entry in CustomUVOverrides leaves customUVs null, and that
					// null is passed on to the add call.
					foreach (KeyValuePair<SkinnedMeshAttachmentConfiguration, int> config in job.Configs)
					{
						List<Vector2> customUVs = null;
						job.CustomUVOverrides.TryGetValue(config.Key, out customUVs);
						if (job.IsStatic)
						{
							data.AddStaticConfig(config.Key, job.LODLevel, config.Value, customUVs);
						}
						else
						{
							data.AddSkinnedConfig(config.Key, job.LODLevel, config.Value, customUVs);
						}
					}
					Loom.DispatchToMainThread(new ThreadDispatchDelegateArg(DispatchJob), job, false, true);
				}
			}
			catch (Exception ex)
			{
				// Exceptions are logged and the loop carries on, so the thread stays alive for
				// later jobs.
				Debug.LogError("CAUGHT EXCEPTION IN THREADED BAKE LOOP");
				Debug.LogException(ex);
			}
			int jobCount;
			lock (_jobQueueLock)
			{
				jobCount = _bakeJobs.Count;
			}
			if (jobCount == 0)
			{
				// The queue is checked again while holding _sleepLock. SubmitJob enqueues before
				// it takes _sleepLock, so either this check sees the new job, or its Pulse comes
				// after Wait has released the lock; in neither case is the wake-up lost.
				lock (_sleepLock)
				{
					lock (_jobQueueLock)
					{
						_sleeping = _bakeJobs.Count == 0;
					}
					// The wait repeats if the thread wakes while _sleeping is still true.
					while (_sleeping)
					{
						Monitor.Wait(_sleepLock);
					}
				}
			}
		}
	}

	/// <summary>
	/// Does the whole bake on the calling thread and calls DispatchJob directly, bypassing the
	/// queue and the bake thread.
	/// </summary>
	private static void DoBakeJobNow(BakeJob job)
	{
		MeshData data = TryGetData();
		job.Data = data;
		foreach (KeyValuePair<SkinnedMeshAttachmentConfiguration, int> config in job.Configs)
		{
			List<Vector2> customUVs;
			job.CustomUVOverrides.TryGetValue(config.Key, out customUVs);
			if (job.IsStatic)
			{
				data.AddStaticConfig(config.Key, job.LODLevel, config.Value, customUVs);
			}
			else
			{
				data.AddSkinnedConfig(config.Key, job.LODLevel, config.Value, customUVs);
			}
		}
		DispatchJob(job);
	}

	/// <summary>
	/// Takes no lock itself; the bake loop calls it while holding _dataPoolLock. Returns null once
	/// all pooled MeshData are out.
	/// </summary>
	private static MeshData TryGetData()
	{
		if (_availableData.Count == 0)
		{
			return null;
		}
		MeshData data = _availableData.Dequeue();
		_dataInUse.Add(data);
		return data;
	}

	/// <summary>
	/// Every per-vertex list must match Verts in length. For example, 100 verts with 99 normals
	/// fails, and the mesh is not written.
	/// </summary>
	private static bool IsJobReady(BakeJob job)
	{
		if (job == null)
		{
			Debug.LogError("NULL JOB");
			return false;
		}
		MeshData data = job.Data;
		if (data == null)
		{
			Debug.LogError("NULL DATA");
			return false;
		}
		int count = data.Verts.Count;
		if (count != data.Normals.Count || count != data.UVs.Count || count != data.Tangents.Count || count != data.CustomUVs.Count)
		{
			Debug.LogError(string.Format("COUNT MISMATCH\n verts:{0} normals:{1} uvs:{2} tangents:{3} customUVs: {4}", data.Verts.Count, data.Normals.Count, data.UVs.Count, data.Tangents.Count, data.CustomUVs.Count));
			return false;
		}
		return true;
	}

	private static void DispatchJob(object job)
	{
		BakeJob bakeJob = job as BakeJob;
		if (bakeJob == null)
		{
			Debug.LogError("something other than a bakejob passed to DispatchJob, arg was " + job);
		}
		if (IsJobReady(bakeJob))
		{
			// On a miss, the baked data is written into TargetMesh and the job is stored in the
			// cache. On a hit, the cached mesh is used, and this job's key is released and its
			// TargetMesh destroyed.
			if (!BakeJobCache.HasCache(bakeJob.Key))
			{
				if (bakeJob.IsStatic)
				{
					bakeJob.Data.WriteToStaticMesh(bakeJob.TargetMesh);
				}
				else
				{
					bakeJob.Data.WriteToSkinnedMesh(bakeJob.TargetMesh);
				}
				Material[] materials = bakeJob.GetMaterials();
				BakeJobCache.AddCache(bakeJob);
				bakeJob.Consumer.Set(bakeJob.TargetMesh, materials);
			}
			else
			{
				Mesh cachedMesh = BakeJobCache.GetMesh(bakeJob.Key);
				Material[] materials = bakeJob.GetMaterials();
				bakeJob.Consumer.Set(cachedMesh, materials);
				bakeJob.Key.Clear();
				Singleton<ClassInstancePool>.Instance.ReleaseInstance(bakeJob.Key);
				if (bakeJob.TargetMesh != null)
				{
					UnityEngine.Object.Destroy(bakeJob.TargetMesh);
				}
			}
		}
		else
		{
			Debug.LogError("bugs found in mesh data going to " + bakeJob.Consumer.GetGameObject().name, bakeJob.Consumer.GetGameObject());
		}
		// The callback, the cleanup and the pool return all run whether or not IsJobReady passed.
		if (bakeJob.OnJobComplete != null)
		{
			bakeJob.OnJobComplete();
		}
		// Data is read before Clear so it can still be put back in the pool afterwards.
		MeshData data = bakeJob.Data;
		bakeJob.Clear();
		Singleton<ClassInstancePool>.Instance.ReleaseInstance(typeof(BakeJob), bakeJob);
		// This runs on a different thread from the bake loop, so the pool is only touched under
		// _dataPoolLock.
		lock (_dataPoolLock)
		{
			_dataInUse.Remove(data);
			_availableData.Enqueue(data);
		}
	}

	/// <summary>
	/// Both the job and its key come from ClassInstancePool, and the key is cleared. SubmitJob
	/// looks up the cache by this key, so the key has to be filled before submitting.
	/// </summary>
	public static BakeJob CreateJob(RenderReferenceBase consumer, ELODState LODlevel, Mesh mesh, bool isStatic = true)
	{
		BakeJob job = Singleton<ClassInstancePool>.Instance.GetNewInstance<BakeJob>();
		BakeJobKey key = Singleton<ClassInstancePool>.Instance.GetNewInstance<BakeJobKey>();
		key.Clear();
		// Off and Uninitialized are rejected: the call logs an error and uses Low instead.
		if (LODlevel == ELODState.Off || LODlevel == ELODState.Uninitialized)
		{
			Debug.LogError(string.Format("Trying to create job with incorrect lod {0}, falling back to lod low", LODlevel));
			LODlevel = ELODState.Low;
		}
		job.Key = key;
		job.Consumer = consumer;
		job.LODLevel = LODlevel;
		job.IsStatic = isStatic;
		job.TargetMesh = mesh;
		return job;
	}

	public static void SubmitJob(BakeJob job)
	{
		// A cache hit finishes on the calling thread and the job never reaches the queue. The key
		// is saved before job.Clear so it can still be cleared and released.
		if (BakeJobCache.HasCache(job.Key))
		{
			Mesh cachedMesh = BakeJobCache.GetMesh(job.Key);
			Material[] materials = job.GetMaterials();
			job.Consumer.Set(cachedMesh, materials);
			if (job.OnJobComplete != null)
			{
				job.OnJobComplete();
			}
			BakeJobKey key = job.Key;
			job.Clear();
			Singleton<ClassInstancePool>.Instance.ReleaseInstance(job);
			key.Clear();
			Singleton<ClassInstancePool>.Instance.ReleaseInstance(key);
			return;
		}
		lock (_jobQueueLock)
		{
			_bakeJobs.Enqueue(job);
		}
		// The bake thread is started on first use, and started again if it has ended.
		if (BakeThread == null || !BakeThread.IsAlive)
		{
			BakeThread = Loom.StartSingleThread(new ThreadStart(ThreadedBakeJobLoop), System.Threading.ThreadPriority.Normal, true);
		}
		lock (_sleepLock)
		{
			_sleeping = false;
			Monitor.Pulse(_sleepLock);
		}
	}

	/// <summary>
	/// Shifts indices by offset, three at a time from startIndex. For example, [0,1,2,0,2,3] with
	/// offset 4 and startIndex 3 becomes [0,1,2,4,6,7]. The part from startIndex must be a whole
	/// number of triangles, or i+1 or i+2 runs past the end and throws.
	/// </summary>
	public static void OffsetTriangles(List<int> triangles, int offset, int startIndex)
	{
		for (int i = startIndex; i < triangles.Count; i += 3)
		{
			triangles[i] += offset;
			triangles[i + 1] += offset;
			triangles[i + 2] += offset;
		}
	}

	public static int GetJobCount()
	{
		if (_bakeJobs == null)
		{
			return 0;
		}
		return _bakeJobs.Count;
	}

	public static int GetAvailableDataCount()
	{
		if (_availableData == null)
		{
			return 0;
		}
		return _availableData.Count;
	}

	public static int GetInUseDataCount()
	{
		if (_dataInUse == null)
		{
			return 0;
		}
		return _dataInUse.Count;
	}

	/// <summary>
	/// Reports a null or dead thread first, and otherwise logs the queue length, read under the
	/// queue lock.
	/// </summary>
	public static void DumpState()
	{
		if (BakeThread == null)
		{
			Debug.LogError("Bake thread is null!");
			return;
		}
		if (!BakeThread.IsAlive)
		{
			Debug.LogError("Bake thread is dead!");
			return;
		}
		int jobCount = 0;
		lock (_jobQueueLock)
		{
			jobCount = _bakeJobs.Count;
		}
		Debug.LogFormat("Bake queue is alive with {0} jobs", jobCount);
	}
}
