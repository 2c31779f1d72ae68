/*
 * Keeps up to TargetSpawnCount objects spawned from one builder asset, placed on ground within a
 * ring around this object. The spawns are tracked in a list that is pruned of destroyed or
 * inactive entries on every slow update. When RespawnDeadSpawns is set, one replacement is spawned
 * per update while the list is below target. Damage taken by this object redirects every tracked
 * AI spawn toward the attacker, throttled to once every three seconds. On net destroy the spawns
 * can be killed along with it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/*
 *	Spawns objects around the locus of the GO
 * set a spawner count so that as objects are killed the spawner respawns them, and vice-versa
 *
 */
[SDKScriptAttribute]
public class SpawnObjectSpawner : SlowUpdater {

#region Public Fields

	public SpawnObjectBuilder SpawnAsset;

	public int TargetSpawnCount = 1;

	public float SpawnRadiusMin = 2f;

	public float SpawnRadiusMax = 4f;

	public bool RespawnDeadSpawns;

	public bool DestroySpawnsOnDestroy;

	public List<GameObject> TrackedSpawns;

#endregion

#region Private Fields

	private NetworkInstantiateConfig _instantiateConfig;

	/// <summary>
	/// Time of the last successful retarget; compared with RETARGET_DELAY in StatsOnEventPublished.
	/// </summary>
	private float _lastRetarget;
	private const float RETARGET_DELAY = 3f;

	/// <summary>
	/// Shared by every spawner; holds a Die event that is applied to spawns with stats when the
	/// spawner is destroyed.
	/// </summary>
	private static EntityEffectRaiseEvent _deathEvent;

#endregion

#region MonoBehaviour

	private void Awake() {
		if ( _deathEvent == null ) {
			EntityEventDataRaiseEvent data = new EntityEventDataRaiseEvent {
				EventType = EEntityEventType.Die
			};
			_deathEvent = new EntityEffectRaiseEvent( data );
		}

		// The list is replaced here, so any spawns set up in the inspector are discarded.
		TrackedSpawns = new List<GameObject>( TargetSpawnCount );

		if ( SpawnAsset == null ) {
			Debug.LogError( String.Format( "No SpawnObjectBuilder assigned on {0}.SpawnObjectSpawner", name ), this );
		} else if ( SpawnAsset.Prefab == null ) {
			Debug.LogError( String.Format( "No Prefab assigned on {0}", SpawnAsset.name ), this );
		} else {
			// The config is only used as a gate: without it OnNetInstantiate spawns nothing.
			_instantiateConfig = SpawnAsset.Prefab.GetComponent<NetworkInstantiateConfig>();

			if ( _instantiateConfig == null ) {
				Debug.LogError( String.Format( "No NetworkInstantiateConfig assigned on {0}", SpawnAsset.Prefab.name ), this );
			}
		}

		EntityStats stats = GetComponent<EntityStats>();
		if ( stats != null ) {
			// Subscribes to this object's stat events so that damage can be forwarded to the
			// spawns.
			stats.OnEventPublished += StatsOnEventPublished;
		}
	}

	public override void OnNetInstantiate() {
		base.OnNetInstantiate();

		if ( _instantiateConfig == null ) {
			return;
		}

		TrackedSpawns.Clear();
		// Makes one attempt per target slot. Slots whose position search fails stay empty unless
		// RespawnDeadSpawns fills them later.
		for ( int i = 0; i < TargetSpawnCount; i++ ) {
			TrySpawn();
		}
	}

	public override void OnNetDestroy() {
		base.OnNetDestroy();

		if ( DestroySpawnsOnDestroy ) {
			// Spawns with EntityStats receive the Die event so they go through their normal death.
			// Others are net-destroyed directly. Only entries that still exist and are active are
			// touched.
			for ( var i = TrackedSpawns.Count - 1; i >= 0; i-- ) {
				GameObject go = TrackedSpawns[i];
				if ( go != null && go.activeInHierarchy ) {
					EntityStats stats = go.GetComponent<EntityStats>();
					if ( stats != null ) {
						_deathEvent.Apply( stats );
					} else {
						Singleton<HNetworkManager>.Instance.NetDestroy( go.HNetworkView() );
					}
				}
			}
		}

		TrackedSpawns.Clear();
	}

	public override float SlowUpdate( float tickSizes ) {
		UpdateTrackedList();

		// Returns 5 after a spawn attempt and 0 otherwise.
		if ( RespawnDeadSpawns && TrackedSpawns.Count < TargetSpawnCount ) {
			TrySpawn();
			return 5f;
		}
		return 0f;
	}

	private void UpdateTrackedList() {
		// Walks backwards so RemoveAt does not shift entries that have not been checked yet.
		for ( var i = TrackedSpawns.Count - 1; i >= 0; i-- ) {
			GameObject go = TrackedSpawns[i];
			if ( go == null || !go.activeInHierarchy ) {
				TrackedSpawns.RemoveAt( i );
			}
		}
	}

	private bool FindSafeSpawnPosition( int attempts, out Vector3 position ) {
		for ( int i = 0; i < attempts; i++ ) {
			float randomradius = UnityEngine.Random.Range( SpawnRadiusMin, SpawnRadiusMax );
			// The angle is a whole number of degrees in 0–359 around the vertical axis; the radius
			// lies between SpawnRadiusMin and SpawnRadiusMax.
			Vector3 randomPoint = Quaternion.AngleAxis( UnityEngine.Random.Range( 0, 360 ), Vector3.up ) * Vector3.forward * randomradius;
			// The ray starts 1000 units above the spawner's height and reaches 1500 units down, so
			// it finds ground down to 500 units below the spawner.
			var raypos = new Vector3( randomPoint.x, 1000, randomPoint.z ) + transform.position;
			RaycastHit hitinfo;
			if ( Physics.Raycast( raypos, Vector3.down, out hitinfo, 1500, LayerMaskManager.TerrainAndConstructions ) ) {
				position = hitinfo.point;
				return true;
			}
		}

		// When every attempt misses terrain and constructions, position is zero and false is
		// returned.
		position = Vector3.zero;
		return false;
	}

	private void TrySpawn() {
		const int kMaxAttempts = 4;
		Vector3 pos;
		var found = FindSafeSpawnPosition( kMaxAttempts, out pos );
		if ( !found ) {
			return;
		}

		// Spawns with the builder's default level and a random seed, facing the same way as the
		// spawner.
		var go = SpawnAsset.Spawn( pos, transform.rotation );
		if ( go != null ) {
			TrackedSpawns.Add( go );
		}
	}

#endregion

#region Events

	private void StatsOnEventPublished( EntityEventData eventData, EntityEffectSourceData sourceData ) {
		// The delay only restarts after a retarget actually happens, so damage from sources that
		// are not players does not extend it.
		if ( Time.time < _lastRetarget + RETARGET_DELAY ) {
			return;
		}

		// this is a bit of a hack, not sure why EEntityEventType.MAX ends up in eventData.EventType, even when it doesn't appear there. I think something's up with serialisation, and it's assigning eventData.EventType to the last value in the enum, even though it should initialise to EEntityEventType.None
		var typedata = eventData as IEventTypeEventData;
		if ( typedata == null ) {
			return;
		}

		// forward that damage we've taken onto our children
		if ( typedata.EventType == EEntityEventType.Damaged ) {
			GameObject go = sourceData.EntitySource;
			if ( go == null ) {
				return;
			}

			// Only damage from a source carrying MemoryObjectPlayer can become a threat.
			MemoryObjectPlayer threat = go.GetComponent<MemoryObjectPlayer>();
			if ( threat == null ) {
				return;
			}

			_lastRetarget = Time.time;

			for ( int i = 0; i < TrackedSpawns.Count; i++ ) {
				GameObject child = TrackedSpawns[i];
				if ( child == null ) {
					continue;
				}

				AIEntity spawn = child.GetComponent<AIEntity>();
				if ( spawn == null ) {
					continue;
				}

				AIActionDealWithThreats ga = spawn.GetActionDealWithThreats();
				if ( ga == null ) {
					continue;
				}

				// Each AI spawn that has a threat-handling action is pointed at the attacker and
				// made to think at once. Spawns without one are skipped.
				ga.ForceNewTarget( threat );
				spawn.ForceThink();
			}
		}
	}

#endregion
}
