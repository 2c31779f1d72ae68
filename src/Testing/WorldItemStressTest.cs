/*
 * Stress-tests loose world items in repeating cycles. Each cycle network-destroys the previous
 * batch, waits a second, and spawns up to Count random items at random ground points. The items
 * are kept for Lifetime seconds before the next cycle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Testing
{
    public class WorldItemStressTest : Test.ITestCommand
    {
        public int Count = 1000;
        public float Lifetime = 60;

        public IEnumerator Execute(Test context, params object[] args)
        {
            RuntimeHurtDB runtime = Singleton<RuntimeHurtDB>.Instance;

            List<ItemGeneratorAsset> matchingRecords = runtime.GetAll<ItemGeneratorAsset>();

            if (matchingRecords.Count == 0)
            {
                context.Log("Failed to find any items!");
                yield break;
            }

            context.Log(string.Format("Found {0} items.", matchingRecords.Count));

            List<GameObject> liveObjects = new List<GameObject>();

            // Both waits are created once and reused by every cycle.
            WaitForSeconds waiter = new WaitForSeconds(Lifetime);
            WaitForSeconds secondWaiter = new WaitForSeconds(1f);

            // Main population loop
            while (true)
            {
                // The first cycle has nothing to destroy; later cycles yield a frame every ten
                // destructions.
                for (int i = 0; i < liveObjects.Count; i++)
                {
                    Singleton<HNetworkManager>.Instance.NetDestroy(liveObjects[i].HNetworkView());

                    if (i % 10 == 0)
                        yield return null;
                }

                liveObjects.Clear();

                context.Log("Destroyed all world items");

                yield return secondWaiter;

                context.Log("Creating new world items");

                for (int i = 0; i < Count; i++)
                {
                    // Items are placed five units above the sampled ground point.
                    Vector3 pos = context.GetRandomPointOnLevel() + Vector3.up * 5;

                    ItemGeneratorAsset gen = matchingRecords.Random();

                    // Null generators and blueprints still use up an attempt, so fewer than Count
                    // items may exist.
                    if (gen == null || gen.IsBlueprint)
                        continue;

                    try
                    {
                        var item = Singleton<GlobalItemManager>.Instance.CreateItem(gen, 1);

                        if (item != null)
                            liveObjects.Add(GlobalItemManager.SpawnWorldItemNice(item, pos));
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogError("Failed to generate item from " + gen);
                        Debug.LogException(e);

                        // A generator that throws is removed for the rest of the run.
                        matchingRecords.Remove(gen);
                    }

                    // Yields at i = 0, 10, 20 and so on, so the default 1000 attempts are spread
                    // over 100 frames.
                    if (i % 10 == 0)
                        yield return null;
                }

                context.Log("Created new world items");

                yield return waiter;
            }
        }
    }
}
