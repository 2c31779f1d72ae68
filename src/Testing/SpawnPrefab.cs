/*
 * Keeps Population network-instantiated copies of the one asset that matches Name. It spawns them
 * at random level points, optionally on the ground, and starts OnSpawn for each new object. With
 * SustainPopulation off it fills once and ends; otherwise it refills every frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Testing
{
    public class SpawnPrefab : Test.ITestCommand
    {
        public string Name;
        public int Population = 100;

        public bool SustainPopulation = true;

        public bool Raycast = true;

        public Test.ITestCommand OnSpawn;

        public IEnumerator Execute(Test context, params object[] args)
        {
            RuntimeHurtDB runtime = Singleton<RuntimeHurtDB>.Instance;

            // The search must return exactly one asset, and that asset must be a GameObject
            // carrying a NetworkInstantiateConfig, or the command logs why and stops.
            var assets = runtime.SearchObjects(Name);

            if (assets.Count != 1)
            {
                context.Log("Failed to find exact match! Aborting...");
                yield break;
            }

            var prefab = assets[0].Object as GameObject;

            if (prefab == null)
            {
                context.Log("Asset was not a prefab! Aborting...");
                yield break;
            }

            var netI = prefab.GetComponent<NetworkInstantiateConfig>();

            if (netI == null)
            {
                context.Log("No NetworkInstantiateConfig on prefab! Aborting...");
                yield break;
            }

            context.Log("Found matching prefabs for " + Name);

            List<GameObject> liveObjects = new List<GameObject>();

            // Main population loop
            while (true)
            {
                // Walks backwards so RemoveAt does not skip entries. Destroyed objects test false
                // through Unity's object comparison, and inactive objects are dropped as well.
                for (int i = liveObjects.Count - 1; i >= 0; i--)
                {
                    if (!liveObjects[i] || !liveObjects[i].activeInHierarchy)
                        liveObjects.RemoveAt(i);
                }

                // Refills the whole gap in one frame: with Population 100 and three objects gone,
                // three are spawned before the next yield.
                while (liveObjects.Count < Population)
                {
                    Vector3 position = context.GetRandomPointOnLevel(Raycast);

                    GameObject go = Singleton<HNetworkManager>.Instance.NetInstantiate(netI, position, Quaternion.identity, 0, 0);

                    liveObjects.Add(go);

                    if(OnSpawn != null)
                        context.LiveObject.StartCoroutine(OnSpawn.Execute(context, go));

                    context.Log(string.Format("Created new prefab " + Name));
                }

                if (!SustainPopulation)
                    break;

                yield return null;
            }

            context.Log(string.Format("Finished spawning prefab " + Name));
        }
    }
}
