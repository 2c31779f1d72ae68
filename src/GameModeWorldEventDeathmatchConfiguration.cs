/*
 * Asset data for the world event deathmatch: the spawn window prefab, the two respawn delays in
 * seconds, the teams and the round gear setups. GetLogicType binds it to
 * GameModeWorldEventDeathmatch.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

[CreateAssetMenu(menuName = "Assets/Game Modes/World Event Deathmatch")]
public class GameModeWorldEventDeathmatchConfiguration : GameModeConfiguration, IUsesSpawnWindow
{
    public GameObject SpawnWindow;

    /// <summary>
    /// Seconds after a death before the player is moved to staging.
    /// </summary>
    public float DeathRespawnTime = 5;
    /// <summary>
    /// Seconds after a death before the player is respawned into the live game.
    /// </summary>
    public float SinbinRespawnTime = 20;
    public List<GameModeTeamStructure> Teams = new List<GameModeTeamStructure>();
    public List<InventoryState> GearRoundSetups = new List<InventoryState>();
    public override Type GetLogicType()
    {
        return typeof(GameModeWorldEventDeathmatch);
    }

    public SpawnWindowBase GetSpawnWindow()
    {
        if (this.SpawnWindow == null)
        {
            return null;
        }

        // Returns null either when no prefab is set or when the prefab has no SpawnWindowBase
        // component.
        return this.SpawnWindow.GetComponent<SpawnWindowBase>();
    }
}
