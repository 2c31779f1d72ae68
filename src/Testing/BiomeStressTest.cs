/*
 * Stress-tests biome lookups. It first checks that the level has a BiomeManager with data, and can
 * replace that data with random per-cell biome values across the test bounds. After that it
 * samples random level points through FillGenerateBiomeData every frame until the coroutine is
 * stopped.
 */
using System.Collections;
using UnityEngine;

namespace Testing
{
    public class BiomeStressTest : Test.ITestCommand
    {
        /// <summary>
        /// This float limit is compared against an int counter, so a fractional value rounds up:
        /// 10.5 gives 11 queries per frame.
        /// </summary>
        public float QueriesPerFrame = 10;

        public bool AutoFillBiomeData = true;

        public IEnumerator Execute(Test context, params object[] args)
        {
            BiomeManager bm = LevelSingleton<BiomeManager>.LevelInstance;

            if (bm == null)
            {
                context.Log("No BiomeManager found in level!");
                yield break;
            }

            if (bm.Data == null)
            {
                context.Log("BiomeManager had no data!");
                yield break;
            }

            if (AutoFillBiomeData)
            {
                // The existing data is cleared, so the first usable biome becomes BaseHurtBiome
                // and gets no grid mapping, while every later biome gets random values.
                bm.Data.Clear();

                RuntimeHurtDB runtime = Singleton<RuntimeHurtDB>.Instance;

                var biomes = runtime.GetAll<HurtBiome>();

                Bounds bounds = context.GetBounds();
                var gridBounds = bm.Data.GridSize;

                for (int b = 0; b < biomes.Count; b++)
                {
                    var biome = biomes[b];

                    if (biome == null || biome == bm.Data.BaseHurtBiome)
                        continue;

                    if (bm.Data.BaseHurtBiome == null)
                    {
                        bm.Data.BaseHurtBiome = biome;
                        continue;
                    }

                    HurtBiomeGridMapping m;
                    if (!bm.Data.BiomeGridDictionary.TryGetValue(biome, out m))
                    {
                        m = new HurtBiomeGridMapping();
                        bm.Data.BiomeGridDictionary[biome] = m;
                    }

                    // Walks the bounds in grid-size steps on the x and z axes and writes one
                    // random byte, from 0 to 255, into the cell under each sample point.
                    for (float x = 0; x < bounds.size.x; x += gridBounds)
                    {
                        for (float y = 0; y < bounds.size.z; y += gridBounds)
                        {
                            var pos = bounds.min + new Vector3(x, 0, y);

                            var index = bm.GridManager.GetCell(pos);

                            m[index] = (byte) Mathf.FloorToInt(Random.value * 255);
                        }
                    }

                    // Bake runs once per biome, after that biome's cells are filled.
                    bm.Data.Bake();
                }
            }

            while (true)
            {
                // A fresh result buffer is made each frame and reused by every query in that
                // frame.
                BiomeCellData cache = new BiomeCellData();

                for (int i = 0; i < QueriesPerFrame; i++)
                {
                    var pos = context.GetRandomPointOnLevel();

                    bm.FillGenerateBiomeData(pos.xz(), cache);
                }

                yield return null;
            }
        }
    }
}
