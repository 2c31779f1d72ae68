/*
 * Deathmatch settings asset that maps to GameModeTeamDeathmatch logic and holds the respawn time,
 * per-round gear setups and team structures.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Assets/Game Modes/Deathmatch")]
public class GameModeDeathmatchConfiguration: GameModeConfiguration, IUsesSpawnWindow
{
    public GameObject SpawnWindow;
    public float RespawnTime = 5.0f;
    public List<InventoryState> GearRoundSetups = new List<InventoryState>();

    public List<GameModeTeamStructure> Teams = new List<GameModeTeamStructure>();

    public override Type GetLogicType()
    {
        return typeof(GameModeTeamDeathmatch);
    }

    public SpawnWindowBase GetSpawnWindow()
    {
        // Returns null when no spawn window prefab is set; otherwise returns the prefab's
        // SpawnWindowBase component, which may itself be null.
        if (SpawnWindow == null) return null;
        return SpawnWindow.GetComponent<SpawnWindowBase>();
    }
}
