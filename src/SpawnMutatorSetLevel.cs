/*
 * Replaces the spawn level with the fixed Value while keeping rarity and position. It writes the
 * new level to the object's SpawnObject and runs Child with the new data.
 */
using ParadoxNotion.Design;

using UnityEngine;

[Name("Set Level")]
public class SpawnMutatorSetLevel : SpawnMutatorBase
{
    public int Value = 1;

    [AllowDerived]
    public ISpawnMutator Child;

    public override void ProcessBase(GameObject go, SpawnEventSourceData sourceData, HurtRandom random)
    {
        // The cast to ushort wraps out-of-range values: 70000 becomes 4464 and -1 becomes 65535.
        SpawnEventSourceData overrideData = new SpawnEventSourceData((ushort)Value, sourceData.Rarity, sourceData.Position);

        SpawnObject spawnObject = go.GetComponent<SpawnObject>();
        if (spawnObject != null)
        {
            spawnObject.OverrideSpawnData((ushort)Value, sourceData.Rarity);
        }

        if (Child != null)
            Child.Process(go, overrideData, random);
    }
}
