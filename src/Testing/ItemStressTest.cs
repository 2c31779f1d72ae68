/*
 * Stress-tests inventories in repeating cycles. Each cycle network-destroys the previous drop
 * caches and waits a second. It then creates Boxes new caches at random ground points and fills
 * each with PopulationPerBox random items. The caches are kept for Lifetime seconds before the
 * next cycle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Testing
{
    public class ItemStressTest : Test.ITestCommand
    {
        public int Boxes = 100;
        public int PopulationPerBox = 1000;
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

          var  storages = new List<Inventory>();

            // Both waits are created once and reused by every cycle.
            WaitForSeconds waiter = new WaitForSeconds(Lifetime);
            WaitForSeconds secondWaiter = new WaitForSeconds(1f);

            // Main population loop
            while (true)
            {
                // On the first cycle the list is empty and nothing is destroyed. After that,
                // destruction yields a frame at i = 0, 10, 20 and so on.
                for (int i = 0; i < storages.Count; i++)
                {
                    Singleton<HNetworkManager>.Instance.NetDestroy(storages[i].networkView);

                    if (i%10 == 0)
                        yield return null;
                }

                storages.Clear();

                context.Log("Destroyed all storages");

                yield return secondWaiter;

                context.Log("Creating new storages");

                for (int i = 0; i < Boxes; i++)
                {
                    Vector3 boxPosition = context.GetRandomPointOnLevel();

                    var newStorage = InventoryUtilities.CreateDropCache(boxPosition, Quaternion.identity);
                        // Capacity is set to its maximum before any items are added.
                        newStorage.SetMaxCapacity();

                    storages.Add(newStorage);

                    for (int j = 0; j < PopulationPerBox; j++)
                    {
                        ItemGeneratorAsset gen = matchingRecords.Random();

                        // Null generators and blueprints are skipped but still count toward
                        // PopulationPerBox, so a box can end up with fewer items.
                        if (gen == null || gen.IsBlueprint)
                            continue;

                        try
                        {
                            var item = Singleton<GlobalItemManager>.Instance.CreateItem(gen, 1);

                            if (item != null)
                                newStorage.GiveItemServer(item, 0, Int32.MaxValue);
                        }
                        catch (Exception e)
                        {
                            Debug.LogError("Failed to generate item from " + gen);
                            Debug.LogException(e);

                            // A generator that throws is removed from the list for all later picks
                            // in this run, including later cycles.
                            matchingRecords.Remove(gen);
                        }

                        // With the default 1000 items per box this yields 100 frames per box, so
                        // the default 100 boxes take about 10000 frames to fill.
                        if (j%10 == 0)
                            yield return null;
                    }
                }

                context.Log("Created new storages");

                yield return waiter;
            }
        }
    }
}
