/*
 * A spawn recipe asset with three parts. First, a prefab or a picker of sub-builders chooses what
 * to spawn. Second, an ordered list of mutators runs on the spawned object. Third, Unity
 * serialization hooks store these parts as JSON rows, since the interface-typed list cannot be
 * serialized directly. Spawn chooses the prefab and network-instantiates it. The instance id it
 * passes identifies the builder whose mutators belong to the object, and BuildPrefab applies those
 * mutators to an existing object.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using ParadoxNotion.Design;
using ParadoxNotion.Serialization;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using uLink;

[CreateAssetMenu( menuName = "Level/Spawns/Object Builder" )]
[SDKScriptAttribute( Full = true )]
[HurtDBPublish]
public class SpawnObjectBuilder : HurtDataBaseScriptableObject, ISerializationCallbackReceiver {

	/// <summary>
	/// When set, BuildPrefab replaces the spawn's level and rarity with Level and Rarity before any
	/// mutator runs.
	/// </summary>
	public bool OverrideSpawnData;

	public int Level = 0;

	public ERarity Rarity;

	public GameObject Prefab;

	[HideInInspector]
	public DerivedComponentJsonDataRow PrefabPickerJson;

	/// <summary>
	/// Filled from PrefabPickerJson after load; the initializer value stays only when no picker
	/// JSON was saved.
	/// </summary>
	public ObjectPicker<SpawnObjectBuilder> PrefabPicker = new UnityObjectPicker<SpawnObjectBuilder>();

	[NonSerialized]
	[AllowDerived]
	[ReorderableList]
	public List<ISpawnMutator> Components = new List<ISpawnMutator>();

	[HideInInspector]
	public List<DerivedComponentJsonDataRow> ComponentsJson = new List<DerivedComponentJsonDataRow>();

	/// <summary>
	/// Each non-null mutator becomes one row holding its assembly-qualified type name and its JSON.
	/// Unity object references are kept in the row's SerializedObjects list. Null entries are
	/// dropped, so they do not survive a save.
	/// </summary>
	public void OnBeforeSerialize() {
		ComponentsJson.Clear();
		for ( int i = 0; i < Components.Count; i++ ) {
			var v = Components[i];
			if ( v == null ) {
				continue;
			}

			var type = v.GetType();
			var param = new DerivedComponentJsonDataRow {
				AssemblyQualifiedName = type.AssemblyQualifiedName
			};
			param.JsonText = JSONSerializer.Serialize( type, v, false, param.SerializedObjects );
			ComponentsJson.Add( param );
		}

		{
			var type = typeof( ObjectPicker<SpawnObjectBuilder> );
			PrefabPickerJson = new DerivedComponentJsonDataRow { AssemblyQualifiedName = type.AssemblyQualifiedName };
			PrefabPickerJson.JsonText = JSONSerializer.Serialize( type, PrefabPicker, false, PrefabPickerJson.SerializedObjects );
		}
	}

	/// <summary>
	/// Rows are deserialized back into mutators in saved order, using the stored type name to
	/// choose the concrete type.
	/// </summary>
	public void OnAfterDeserialize() {
		Components.Clear();

		if ( ComponentsJson == null ) {
			return;
		}

		for ( int i = 0; i < ComponentsJson.Count; i++ ) {
			var row = ComponentsJson[i];
			Components.Add( (ISpawnMutator)JSONSerializer.Deserialize( Type.GetType( row.AssemblyQualifiedName ), row.JsonText, row.SerializedObjects ) );
		}

		// With no saved picker JSON the current PrefabPicker is kept as it is.
		if ( PrefabPickerJson == null || PrefabPickerJson.JsonText == null ) {
			return;
		}

		{
			var type = typeof( ObjectPicker<SpawnObjectBuilder> );
			PrefabPicker = (ObjectPicker<SpawnObjectBuilder>)JSONSerializer.Deserialize( type, PrefabPickerJson.JsonText, PrefabPickerJson.SerializedObjects );
		}
	}

	/// <summary>
	/// Mutators run in list order. Each one receives the same source data and random source, so
	/// later mutators see what earlier ones changed.
	/// </summary>
	public void BuildPrefab( GameObject go, SpawnEventSourceData sourceData, HurtRandom seed ) {
		if ( OverrideSpawnData ) {
			sourceData.Rarity = Rarity;
			// The cast wraps values outside 0–65535; for example, a Level of -1 becomes 65535.
			sourceData.Level = (ushort)Level;

			SpawnObject so = go.GetComponent<SpawnObject>();
			if ( so != null ) {
				so.OverrideSpawnData( (ushort)Level, Rarity );
			}
		}

		for ( int i = 0; i < Components.Count; i++ ) {
			Components[i].Process( go, sourceData, seed );
		}

		// Once every mutator has run, EntityStats (if present) is made to think immediately so the
		// new values take effect.
		FinaliseObject( go );
	}

	/// <summary>
	/// Only objects with EntityStats are affected; others are left untouched.
	/// </summary>
	private void FinaliseObject( GameObject obj ) {
		EntityStats stats = obj.GetComponent<EntityStats>();
		if ( stats != null ) {
			stats.ForceThink();
		}
	}

	public GameObject Spawn( Vector3 position, Quaternion rotation, ushort level = 1, ushort? seed = null ) {
		ushort instId = 0;
		GameObject prefab_to_spawn = Prefab;
		// Without picker entries this builder's own prefab and instance index are used.
		if ( PrefabPicker == null || PrefabPicker.Mapping == null || PrefabPicker.Mapping.Count == 0 ) {	// no picker, use this
			prefab_to_spawn = Prefab;
			instId = Singleton<RuntimeHurtDB>.Instance.GetTypeInstanceIndex( this );
		} else {	// we have a picker, use that
			var sub = PrefabPicker.Pick( level, new HurtRandom( Random.Range( 0, int.MaxValue ) ) );	// this could be null, but even if it is, it'll be the fallback so will have the right prefab
			// Descends through nested pickers while the picked builder has no prefab of its own
			// but does have a picker. Each level rolls a fresh random seed.
			while ( sub != null && sub.Prefab == null && sub.PrefabPicker != null ) {
				sub = sub.PrefabPicker.Pick( level, new HurtRandom( Random.Range( 0, int.MaxValue ) ) );
			}
			if ( sub == null ) {	// nothing was picked, use this
				sub = this;
			}
			instId = Singleton<RuntimeHurtDB>.Instance.GetTypeInstanceIndex( sub );	// we use the sub-builder as the instance id, because it will have the components associated with that builder
			if ( sub.Prefab != null ) {
				prefab_to_spawn = sub.Prefab;
			}
		}

		// Returns null when no builder in the chain supplies a prefab.
		if ( prefab_to_spawn == null ) {
			Debug.Log( "Spawn builder couldn't decide on prefab " + name );
			return null;
		}

		// The prefab must carry a NetworkInstantiateConfig to be net-instantiated; without one
		// nothing is spawned.
		NetworkInstantiateConfig cfg = prefab_to_spawn.GetComponent<NetworkInstantiateConfig>();
		if ( cfg == null ) {
			Debug.Log( String.Format( "Prefab {0} didn't have a NetworkInstantiateConfig!", prefab_to_spawn.name ) );
			return null;
		}

		// Packs the level into the low 16 bits and the given seed or a random one into the high 16 bits; see
		// SpawnUtilities.PackInitialData.
		int spawndata = SpawnUtilities.PackInitialData( level, seed ?? (ushort)( Random.value * ushort.MaxValue ) );
		GameObject spawn = Singleton<HNetworkManager>.Instance.NetInstantiate( uLink.NetworkPlayer.server, cfg, position, rotation, spawndata, instId, false );

		return spawn;
	}

	public bool HasPrefab() {
		// True when a prefab is set directly or the picker has at least one entry.
		return Prefab != null || ( PrefabPicker != null && PrefabPicker.Mapping.Count != 0 );
	}
}

[System.Serializable]
public class UnityObjectPicker<T> : ObjectPicker<T> where T : UnityEngine.Object {
}
