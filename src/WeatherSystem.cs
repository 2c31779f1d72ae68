/*
 * Networked weather event that, after a warning period, writes its strength into a biome grid
 * mapping around its position. On NetworkStart it finds or creates the mapping for its Biome. The
 * server then rolls a lifetime, registers a warning map marker and sends the creation time and
 * lifetime to clients in a buffered RPC, while clients hold a sentinel creation time until that
 * arrives. WaitForWarningTime swaps the marker when the warning ends and starts CellUpdates, which
 * sweeps the square around the position one batch of cells per frame. The server destroys the
 * object once warning plus lifetime has passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using uLink;
using UnityEngine;

/// <summary>
/// Base class for all weather systems
/// </summary>
[SDKScript]
public class WeatherSystem : RefTrackedBehavior<WeatherSystem>
{
	public HurtBiome Biome;

	[Header("Map Marker")]
	public GameObject WarningMarker;
	public GameObject MapMarker;

	[LocalizationKey]
	public string Name;

	/// <summary>
	/// Strength of this weather system as a function of age
	/// </summary>
	public AnimationCurve StrengthOverTime = new AnimationCurve(
		new Keyframe(0, 0),
		new Keyframe(0.25f, 1),
		new Keyframe(0.75f, 1),
		new Keyframe(1f, 0f)
	);

	/// <summary>
	/// Strength of this weather system at distance from center
	/// </summary>
	public AnimationCurve StrengthOverDistance = new AnimationCurve(
		new Keyframe(0, 1),
		new Keyframe(0.75f, 1),
		new Keyframe(1f, 0f)
	);

	/// <summary>
	/// Duration of this weather event
	/// </summary>
	public Vector2 Duration = new Vector2(300, 600);

	/// <summary>
	/// How long to show warning prior to starting the weather
	/// </summary>
	public float WarningTime = 120;

	/// <summary>
	/// The range of effect, client will use xz only to judge
	/// </summary>
	public float Range = 500;

	public Color WarningColor = Color.white;
	public Color MarkerColor = Color.white;

	/// <summary>
	/// Current strength is the attenuation by the time curve
	/// </summary>
	public float CurrentStrength
	{
		get
		{
			// Zero during the warning, then the time curve at the fraction of lifetime elapsed:
			// WarningTime 120, lifetime 400 and 220 alive give (220-120)/400 = 0.25.
			float timeAlive = (float)uLink.NetworkTime.serverTime - _creationTime;
			if (timeAlive < WarningTime)
			{
				return 0;
			}
			return StrengthOverTime.Evaluate(Mathf.Clamp01((timeAlive - WarningTime) / _lifetime));
		}
	}

	/// <summary>
	/// Server time at start; clients hold -1 until RPCSyncProxy delivers the server's value.
	/// </summary>
	private float _creationTime;

	private float _lifetime;

	private Vector3 _lastPosition;

	private bool _hasChangedMarker;

	private HurtBiomeGridMapping _biomeGridMapping;

	private MapMarkerData _mapMarker = new MapMarkerData();

	protected override void NetworkStart()
	{
		base.NetworkStart();

		var biomeData = LevelSingleton<BiomeManager>.LevelInstance.Data;
		if (biomeData == null)
		{
			Debug.LogWarning("Weather unsupported with no biome data");
			if (uLink.Network.isServer)
			{
				HNetworkManager.Instance.NetDestroy(this.networkView);
			}
			return;
		}

		_biomeGridMapping = null;
		// A missing mapping is created with Overlay blending and stored in the shared dictionary,
		// so later systems for the same biome find it.
		if (!biomeData.BiomeGridDictionary.TryGetValue(Biome, out _biomeGridMapping))
		{
			Debug.LogWarningFormat(this, "Weather System {0} couldn't find a mapping for {1}, adding to grid dictionary", name, Biome);
			_biomeGridMapping = new HurtBiomeGridMapping();
			_biomeGridMapping.BlendMode = HurtBiomeGridMapping.EBiomeBlendMode.Overlay;
			biomeData.BiomeGridDictionary.Add(Biome, _biomeGridMapping);
		}

		StartCoroutine(WaitForWarningTime());

		if (!uLink.Network.isServer)
		{
			// The -1 sentinel makes IsAffecting return false until the RPC arrives; markers exist
			// only on the server, so the client drops its copy.
			_creationTime = -1;
			_lifetime = 0;
			_mapMarker = null;
			return;
		}

		_lastPosition = transform.position;
		_hasChangedMarker = false;

		_creationTime = (float)uLink.NetworkTime.serverTime;
		_lifetime = UnityEngine.Random.Range(Duration.x, Duration.y);

		_mapMarker.Prefab = WarningMarker;
		_mapMarker.Global = true;
		_mapMarker.Color = WarningColor;
		_mapMarker.Position = transform.position;
		// Scale is the diameter, twice Range, so the marker spans the whole affected circle.
		_mapMarker.Scale = Vector3.one * Range * 2;
		_mapMarker.ExpireTime = (float)(uLink.NetworkTime.serverTime + WarningTime);
		_mapMarker.Label = Name;
		_mapMarker.ShowInCompass = false;

		MapManagerServer.Instance.RegisterMarker(_mapMarker);

		// Buffered, so clients that connect later still receive the timing.
		RPC("RPCSyncProxy", uLink.RPCMode.OthersBuffered, _creationTime, _lifetime);
	}

	[RPC]
	void RPCSyncProxy(float creationTime, float lifeTime)
	{
		_creationTime = creationTime;
		_lifetime = lifeTime;
	}

	System.Collections.IEnumerator WaitForWarningTime()
	{
		yield return null;

		while (true)
		{
			float timeAlive = (float)uLink.NetworkTime.serverTime - _creationTime;
			if (timeAlive < WarningTime)
			{
				yield return null;
			}
			else
			{
				break;
			}
		}

		if (uLink.Network.isServer && !_hasChangedMarker)
		{
			_hasChangedMarker = true;
			_mapMarker.Prefab = MapMarker;
			_mapMarker.ExpireTime = 0;
			_mapMarker.Color = MarkerColor;
			_mapMarker.NetworkObject.InvalidateInfrequent();
		}

		StartCoroutine(CellUpdates());
	}

	System.Collections.IEnumerator CellUpdates()
	{
		yield return null;
		
		GridManagerInt gm = LevelSingleton<BiomeManager>.LevelInstance.GridManager;

		float gridSize = gm.GRID_SIZE;
		// Corner of a square of side 2 * Range centered on the position; it and framePosition are
		// taken once, so a moving system keeps sweeping where it started.
		Vector3 min = transform.position - new Vector3(Range, 0, Range);

		int updateCount = 0;
		int updatesPerFrame = 50;

		float timeStrength = CurrentStrength;

		Vector3 framePosition = transform.position;

		// The sweep repeats until StopAllCoroutines runs on destruction.
		while (true)
		{
			for (float u = 0; u < Range * 2; u += gridSize)
			{
				for (float v = 0; v < Range * 2; v += gridSize)
				{
					Vector3 pos = min + new Vector3(u, 0, v);

					// Distance as a fraction of Range, clamped to 1: with Range 500, a cell 250
					// away gives 0.5, and corners, up to about 707 away, give 1.
					float dist = Mathf.Clamp01(Mathf.Sqrt((framePosition - pos).sqrMagnitude / (Range * Range)));

					float distStrength = StrengthOverDistance.Evaluate(dist);

					float strength = distStrength * timeStrength;
					if (strength > 0)
					{
						int cell = gm.GetCell(pos);
						byte cur;
						_biomeGridMapping.TryGetValue(cell, out cur);
						// Keeps the higher of the stored and new values, so the mapping holds the
						// highest value written so far: strength 0.5 gives 127.5, stored as 127.
						_biomeGridMapping[cell] = (byte)Mathf.Max(Mathf.Clamp(strength * 255, 0, 255), cur);
					}

					updateCount++;
					// After every 50 cells the sweep yields a frame and then resamples the time
					// strength.
					if (updateCount >= updatesPerFrame)
					{
						updateCount = 0;
						yield return null;
						timeStrength = CurrentStrength;
					}
				}
			}
		}
	}

	public void LateUpdate()
	{
		if (uLink.Network.isServer)
		{
			float timeAlive = (float)uLink.NetworkTime.serverTime - _creationTime;
			// The rolled duration counts from the end of the warning time.
			if (timeAlive > WarningTime + _lifetime)
			{
				HNetworkManager.Instance.NetDestroy(this.networkView);
			}
		}
	}

	protected override void OnNetDestroy()
	{
		base.OnNetDestroy();
		if (uLink.Network.isServer)
		{
			MapManagerServer.Instance.DeregisterMarker(_mapMarker);
		}
		WeatherManager.Instance.CleanUpSystem(this);
		StopAllCoroutines();
	}

	public void OnDrawGizmos()
	{
		Gizmos.DrawWireSphere(transform.position, Range);
	}

	public bool IsAffecting(Vector3 position)
	{
		if (Mathf.Approximately(_creationTime, -1))
		{
			return false;
		}

		float timeAlive = (float)uLink.NetworkTime.serverTime - _creationTime;
		if (timeAlive < WarningTime)
		{
			return false;
		}

		// Only horizontal distance counts, and a point exactly at Range still counts as affected.
		if (Vector2.Distance(position.xz(), this.transform.position.xz()) > Range)
		{
			return false;
		}

		return true;
	}
}
