/*
 * Asset holding a director's spawn configurations and level map. Initialize is a coroutine that
 * goes through the configurations in list order, waiting one frame at a time until each reports
 * Deserialized before initializing it.
 */
using System.Collections.Generic;

[SDKScript(Full = true)]
[UnityEngine.CreateAssetMenu(menuName = "Level/Spawns/Spawn Director Data")]
public class SpawnDirectorData : HurtDataBaseScriptableObject
{
    public List<SpawnConfiguration> Spawns = new List<SpawnConfiguration>();
    public SpawnLevelMapping LevelMap = new SpawnLevelMapping();

    public System.Collections.IEnumerator Initialize()
    {
        for (int i = 0; i < Spawns.Count; i++)
        {
            while (!Spawns[i].Deserialized)
            {
                yield return null;
            }
            Spawns[i].Initialize();
        }

        yield break;
    }
}
