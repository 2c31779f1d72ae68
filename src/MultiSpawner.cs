/*
 * Server-side timed spawner driven by SlowUpdate. After an initial wait, it prunes destroyed or
 * inactive objects from SpawnedList and, while the population is below SpawnedLimit, lets Think
 * decide whether a spawn is due. SpawnItem picks a random prefab config and a random Spawn area,
 * casts a ray down onto marked ground and network-instantiates there. ResolveProxyReferences
 * builds the config array that SpawnItem draws from, and SpawnItem does nothing while that array
 * is missing or empty. FindObjects runs once, as a hook for subclasses to adopt existing objects.
 */
using UnityEngine;
using System.Collections.Generic;
using uLink;
using System;

public class MultiSpawner : SlowUpdater, IProxyResolutionCallback
{
	public float LastSpawn;
	protected List<GameObject> SpawnedList;
	public GameObject[] Spawnables;
	private NetworkInstantiateConfig[] _spawnables;
	public List<Spawn> Spawns;
	public Vector3 Offset;
	private float _spawnedTime;
	public int MinimumSpawnCount;
	protected bool HasSearched;
	public bool ChildToSelf = true;

	public float SecondsPerSpawn = 5f;
	/// <summary>
	/// With no players on the server the curve gives 1, the full delay. With a full server it gives
	/// 1/60.
	/// </summary>
	public AnimationCurve SpawnTimeFalloffByPlayerCount = new AnimationCurve(new Keyframe[]
		{
		new Keyframe(0f, 1f, 0f, 0f),
		new Keyframe(1f, 1f / 60 , 0f, 0f)
		});
	public int SpawnedLimit = 10;
	public float InitialWaitTime = 60f;
	public float VariancePercent = .2f;

    public virtual int CurrentSpawnPopulation
    {
        get
        {
            return SpawnedList.Count;
        }
    }
    /// <summary>
    /// A player count of zero is treated as one. The base delay is scaled by the curve factor and
    /// doubled, then added to LastSpawn. For example, with SecondsPerSpawn 5 and VariancePercent
    /// 0.2 the base is 4 to 5 seconds, so the next spawn comes 8f to 10f seconds after LastSpawn,
    /// where f is the curve factor.
    /// </summary>
    public float GetNextSpawnTime()
    {
        int denominator = Math.Max(GameManager.Instance.GetPlayerCount(), 1);
        float playerCountRatio = (float)denominator / (float)GameManager.Instance.ServerConfig.MaxPlayers;
        float timeCurveFactor = SpawnTimeFalloffByPlayerCount.Evaluate(playerCountRatio);
        // Uniform between SecondsPerSpawn*(1-VariancePercent) and SecondsPerSpawn.
        float itemSpawnTime = SecondsPerSpawn * VariancePercent * UnityEngine.Random.value + SecondsPerSpawn * (1 - VariancePercent);
        float nextSpawnTime = (itemSpawnTime * timeCurveFactor * 2) + (this.LastSpawn);
        return nextSpawnTime;
    }

	private void Awake()
	{
		SpawnedList = new List<GameObject>();
		LastSpawn = Time.time;
	}

	private void OnDrawGizmosSelected()
	{
		if (Spawns == null)
		{
			return;
		}

		Gizmos.color = Color.green;

		float scaleX = transform.lossyScale.x;

		foreach (Spawn p in Spawns)
		{
			Gizmos.DrawWireSphere(p.Position * scaleX, p.Range * scaleX);
		}
	}

    public override float SlowUpdate(float tickSizes)
    {
        if (!uLink.Network.isServer)
            return 0f;

        // The initial wait adds up the tick sizes passed in, not elapsed Time.time.
        if (_spawnedTime < InitialWaitTime)
        {
            _spawnedTime += tickSizes;
            return 0;
        }

        if (!HasSearched)
            FindObjects();

        // Walks backwards so that RemoveAt does not skip entries.
        for (int i = SpawnedList.Count - 1; i >= 0; i--)
        {
            GameObject g = SpawnedList[i];

            if (g == null || !g.activeSelf)
                SpawnedList.RemoveAt(i);
        }

        if (CurrentSpawnPopulation >= SpawnedLimit)
            return 0f;


        return Think(tickSizes);
    }

    /// <summary>
    /// Below MinimumSpawnCount the timer is bypassed, but SpawnedLimit still applies. The returned
    /// value starts at 0.01 and becomes 9.01 after a spawn attempt. LastSpawn is reset even when
    /// SpawnItem returns false.
    /// </summary>
    protected virtual float Think(float tickSize)
    {
        float returnSleepTime = 0.01f; // frame time sleep here
        float timedAdjustment = this.GetNextSpawnTime();
        if (UnityEngine.Time.time > timedAdjustment || this.CurrentSpawnPopulation<MinimumSpawnCount)
        {
            if (this.CurrentSpawnPopulation < this.SpawnedLimit)
            {
                this.SpawnItem();
                this.LastSpawn = UnityEngine.Time.time;
                returnSleepTime += 9f;
            }
        }
        return returnSleepTime;
    }

    protected virtual void FindObjects()
	{
		HasSearched = true;
	}

	/// <summary>
	/// Makes up to 10 tries. Each picks a point in a circle of spawn.Range around spawn.Position,
	/// both scaled by the x lossy scale, then casts down from height 1000 over 2000 units against
	/// mask 0x200000. An object is spawned only when the hit collider has a GroundMarker.
	/// </summary>
	protected virtual bool SpawnItem()
	{
		if (_spawnables == null || _spawnables.Length == 0)
			return false;

		NetworkInstantiateConfig item = _spawnables[UnityEngine.Random.Range(0, _spawnables.Length)];

		if (item == null)
			return false;

		Spawn spawn = Spawns.Random();

		float scaleX = transform.lossyScale.x;

		for (int i = 0; i < 10; i++)
		{
			Vector3 v = UnityEngine.Random.insideUnitCircle * spawn.Range * scaleX;
			v = new Vector3(v.x, 1000, v.y) + spawn.Position * scaleX;

			RaycastHit hit;
			if (Physics.Raycast(v, Vector3.down, out hit, 2000f, 0x200000))
			{
				Debug.DrawLine(v, hit.point, Color.red, 5f);
				if (hit.collider.gameObject.GetComponent<GroundMarker>() != null)
				{
					Quaternion rot = Quaternion.Euler(0f, (float)UnityEngine.Random.Range(0, 360), 0f);
					Vector3 position = hit.point + Offset;
					GameObject ret = HNetworkManager.Instance.NetInstantiate(uLink.NetworkPlayer.server, item, position, rot, GameManager.GetSceneTime(), ushort.MaxValue, false);
					if (ret == null)
						return false;

					SpawnedList.Add(ret);

					// The spawned object is parented here only if it has no parent yet.
					if (ret.transform.parent == null && ChildToSelf)
						ret.transform.parent = transform;
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Rebuilds _spawnables from Spawnables, skipping null entries and prefabs without a
	/// NetworkInstantiateConfig. A null slot on an object whose name contains "airdrop", in any
	/// letter case, is filled with the Airdrop reference and kept.
	/// </summary>
	public void ResolveProxyReferences()
	{
		List<NetworkInstantiateConfig> configs = new List<NetworkInstantiateConfig>();

		for (int i = 0; i < Spawnables.Length; i++)
		{
			if (Spawnables[i] == null)
			{
                if(this.gameObject.name.ToLower().Contains("airdrop"))
                    Spawnables[i] = RuntimeAssetManager.Instance.RefList.Airdrop.gameObject;
                else
                    continue;
			}
			
			var config = Spawnables[i].GetComponent<NetworkInstantiateConfig>();
			if (config == null)
				continue;

			configs.Add(config);
		}

		_spawnables = configs.ToArray();
	}
}
