/*
 * Holds assets and services shared at runtime. It resolves proxies into the reference list and
 * water builder, pre-fills object pools, builds a fixed table of pseudo-random bytes, and creates
 * or destroys the first-person model. Awake loads every RuntimeScriptableSingletonBase asset
 * already in memory, so each one registers itself as its type's instance. ResolveProxies must run
 * before InitFPSModel, because RefList starts null.
 */
using UnityEngine;
using System;

using NodeCanvas.BehaviourTrees;
using NodeCanvas.Framework;
using ParadoxNotion;
using ParadoxNotion.Design;

using uLink;

public class RuntimeAssetManager : Singleton<RuntimeAssetManager>
{
    public LevelRootRegister LevelRoot;
    public byte[] RandomData;
    public HackyScriptReferencesList RefList { get; private set; }
    [System.NonSerialized]
    public HurtWaterAssetBuilder HurtWaterBuilder;
    public HackyScriptReferencesList RefListProxy;
    public HurtWaterAssetBuilder HurtWaterBuilderProxy;
    public Shader UberShader;
    public Shader UberWithBackface;

    public RuntimeAssetManager()
    {
        // A fixed seed gives the same 5000 bytes on every run with a given System.Random
        // implementation.
        System.Random r = new System.Random(12871);
        RandomData = new byte[5000];
        r.NextBytes(RandomData);
    }

    public override void Awake()
    {
        base.Awake();

        var scriptableSingletons = Resources.FindObjectsOfTypeAll<RuntimeScriptableSingletonBase>();
        foreach(var scriptableSingleton in scriptableSingletons)
        {
            scriptableSingleton.Load();
        }
    }

    public bool LoadNavmesh()
    {
        return true;
    }

    /// <summary>
    /// Wraps the index over the table, so index 5003 reads entry 3. The index must not be negative:
    /// in C#, -1 % 5000 is -1.
    /// </summary>
    public byte GetRandomByte(int index)
    {
        return RandomData[index % 5000];
    }

    public void InitFPSModel()
    {
        // Instantiates the first-person prefab and keeps it across scene loads. The weapon camera
        // is parented with worldPositionStays false, so it keeps its local pose relative to the
        // model.
        var fpsModel = GameObject.Instantiate(Singleton<RuntimeAssetManager>.Instance.RefList.FPSPrefab);
        DontDestroyOnLoad(fpsModel);

        Transform fpsModelXForm = fpsModel.transform;
        Singleton<WeaponCamera>.Instance.transform.SetParent(fpsModelXForm, false);
    }

    public void TeardownFPSModel()
    {
        if (LevelSingleton<FirstPersonManager>.LevelInstance != null && Singleton<WeaponCamera>.HasInstance())
        {
            // Detaching the camera first keeps it alive when the object below is destroyed.
            Singleton<WeaponCamera>.Instance.transform.SetParent(null, false);
            Destroy(LevelSingleton<FirstPersonManager>.LevelInstance.gameObject);
        }
    }

    public void ResolveProxies()
    {
        RefList = (HackyScriptReferencesList)Singleton<RuntimeHurtDB>.Instance.ResolveProxy(RefListProxy);
        HurtWaterBuilder = (HurtWaterAssetBuilder)Singleton<RuntimeHurtDB>.Instance.ResolveProxy(HurtWaterBuilderProxy);

        // Clients pre-fill the pools with 50 item slots and 10 display slots. The data
        // sub-renderer pool below is filled on both client and server.
        if (!uLink.Network.isServer && RefList != null && RefList.UIBuilder != null)
        {
            Singleton<GameObjectPool>.Instance.PoolObject(RefList.UIBuilder.ItemSlot.Prefab, 50);
            Singleton<GameObjectPool>.Instance.PoolObject(RefList.UIBuilder.DisplaySlot.Prefab, 10);
        }

        if (RefList != null && RefList.DataSubRendererPrefab != null)
        {
            Singleton<GameObjectPool>.Instance.PoolObject(RefList.DataSubRendererPrefab.gameObject, 50);
        }
    }
}

public abstract class RuntimeScriptableSingletonBase : ScriptableObject
{
    public abstract void Load();
}

/// <summary>
/// Each subclass holds one static instance. Load registers the asset it is called on, and Instance
/// loads the asset lazily from Resources, by type name, on first access.
/// </summary>
public class RuntimeScriptableSingleton<T> : RuntimeScriptableSingletonBase where T : RuntimeScriptableSingleton<T>
{
    private static T _instance;

    public override void Load()
    {
        // The constraint on T makes this cast match the concrete subclass.
        _instance = (T)this;
    }

    public static T Instance
    {
        get
        {
            // If loading returns null, the field stays null and the next access tries to load
            // again.
            if (_instance == null)
            {
                _instance = LoadCreate();
            }

            return _instance;
        }
    }

    public static T LoadCreate()
    {
        T instance = Resources.Load<T>(typeof(T).Name);
        // The asset file exists under the project's Resources folder but Resources.Load returned
        // nothing, so this case is logged as an error.
        if (instance == null && System.IO.File.Exists(Application.dataPath + "/Shared/ScriptableSingletons/Resources/" + typeof(T).Name + ".asset"))
        {
            Debug.LogError("Resources.Load failed!");
        }

        if (instance != null)
        {
            instance.Load();
            return instance;
        }

        return null;
    }
}
