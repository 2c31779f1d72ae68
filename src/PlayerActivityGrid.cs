/*
 * Keeps a sparse heat map of grid cells around players, driven by one coroutine that works on the
 * server or when IsDebug is set. Each pass marks every cell in a square around each active player,
 * warms cells from those counts, cools all cells by elapsed time, and removes those below zero. It
 * then runs ready consumers one at a time. Consumers hear through OnCellActivated and
 * OnCellExpired when a cell enters or leaves the map. Cells are taken from ClassInstancePool and
 * returned to it. Start must run first, because it builds GridManager and _playerHeating.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[SDKScriptAttribute(ConstantsOnly = true)]
public class PlayerActivityGrid : Singleton<PlayerActivityGrid>
{
    /// <summary>
    /// These two constants are only handed to the GridManagerInt constructor. GRID_SIZE, the cell
    /// width used below, comes from that object.
    /// </summary>
    public const float CellScale = 0.75f;
    
    public const float CellResolution = 60f;
    
    /// <summary>
    /// Keyed by GridManager's integer cell index. It holds only cells that have had a player nearby
    /// and have not yet cooled away.
    /// </summary>
    public Dictionary<int, PlayerActivityCell> PlayerActivityCells;
    
    [NonSerialized]
    public GridManagerInt GridManager;
    
    private float _lastCool;
    
    private float _lastHeat;
    
    public float CoolPerSecond = 1f;

    public int PlayersPerFrame = 5;

    public float PlayerHeat = 10f;

    public float MaxHeatPerPlayer = 600f;

    public float HeatRadius = 100f;

    public float MinHeat = 60f;

    public bool IsDebug;

    /// <summary>
    /// Index offsets that are added to a player's cell to reach each cell in the heating square.
    /// They are built once in InitializeGrid.
    /// </summary>
    private int[] _playerHeating;

    /// <summary>
    /// Expired cells are collected here because the dictionary cannot be modified while it is being
    /// enumerated.
    /// </summary>
    private readonly List<PlayerActivityCell> _removalList;

    public List<IActivityConsumer> Consumers;

    public bool Visualise;

    public PlayerActivityGrid()
    {
        _removalList = new List<PlayerActivityCell>();
        PlayerActivityCells = new Dictionary<int, PlayerActivityCell>(1000);
        Consumers = new List<IActivityConsumer>();
    }
    
    private void InitializeGrid()
    {
        var offsets = new List<int>();
        GridManager = new GridManagerInt(CellResolution, CellScale);

        // The offsets form a square. With a GRID_SIZE of 60, ceil(100 / 60) = 2 gives dx and dy
        // from -2 to 2, which is 25 offsets, including corner cells beyond HeatRadius.
        var cellRadius = Mathf.CeilToInt(HeatRadius / GridManager.GRID_SIZE);

        for (int dx = -cellRadius; dx <= cellRadius; dx++)
        {
            for (int dy = -cellRadius; dy <= cellRadius; dy++)
            {
                offsets.Add(GridManager.GetOffset(dx, dy));
            }
        }
        _playerHeating = offsets.ToArray();
    }

    public void Start()
    {
        InitializeGrid();
        _lastCool = Time.time;
        StartCoroutine(Processor());
    }

    public IEnumerator Processor()
    {
        var statManagerCache = new List<PlayerStatManager>();
        while (true)
        {
            // Clients without IsDebug do no work and only yield each frame.
            if (uLink.Network.isServer || IsDebug)
            {
                {
                    // Seconds since the previous heating step, used to scale how fast occupied
                    // cells warm.
                    float heatAmount = (Time.time - this._lastHeat);
                    this._lastHeat = Time.time;

                    using (var playerEnumerator = RefTrackedBehavior<PlayerStatManager>.GetEnumerator())
                    {
                        statManagerCache.Clear();
                        while (playerEnumerator.MoveNext())
                        {
                            statManagerCache.Add(playerEnumerator.Current.Value);
                        }

                        for (var i = 0; i < statManagerCache.Count; i++)
                        {
                            var player = statManagerCache[i];
                            if (player == null || player.Equals(null))
                            {
                                continue;
                            }

                            // A failure for one player is logged and the loop moves on to the
                            // rest.
                            try
                            {
                                HeatPlayer(player);
                            }
                            catch (Exception e)
                            {
                                Debug.LogError("Exception in activity grid: " + e.Message + " " + e.StackTrace);
                            }

                            // With the default of 5, this yields after i = 0, 5, 10 and so on,
                            // spreading heating over frames.
                            if (i % PlayersPerFrame == 0)
                            { yield return null; }
                        }
                    }

                    try
                    {
                        using (var cellEnumerator = PlayerActivityCells.GetEnumerator())
                        {
                            while (cellEnumerator.MoveNext())
                            {
                                var pair = cellEnumerator.Current;
                                var cell = pair.Value;

                                // Any occupied cell is first lifted to at least MinHeat.
                                if (cell.PlayersInFrame > 0)
                                {
                                    cell.Heat = Mathf.Max(cell.Heat, MinHeat);
                                }

                                // Heat grows by PlayerHeat per player per second, capped at
                                // MinHeat plus MaxHeatPerPlayer per player. Two players for 0.5 s
                                // take a new cell from 60 to 70, and never past 1260. With no
                                // players, Min returns the current heat, so the cell is left
                                // unchanged.
                                float heat = Mathf.Min(cell.Heat + cell.PlayersInFrame * PlayerHeat * heatAmount, MinHeat + MaxHeatPerPlayer * cell.PlayersInFrame);
                                cell.Heat = Mathf.Max(cell.Heat, heat);
                                // Player counts are kept per pass, and HeatCell builds them up
                                // again on the next one.
                                cell.PlayersInFrame = 0;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("Exception in activity grid: " + e.Message + " " + e.StackTrace);
                    }
                }

                // Cooling keeps its own timestamp. With CoolPerSecond at 1, a cell at 70 lasts
                // about 70 s without players.
                float coolAmount = (Time.time - this._lastCool) * CoolPerSecond;
                this._lastCool = Time.time;

                using (var pairEnumerator = PlayerActivityCells.GetEnumerator())
                {
                    int frameCount = 0;
                    while (pairEnumerator.MoveNext())
                    {
                        frameCount++;
                        var pair = pairEnumerator.Current;
                        var cell = pair.Value;

                        // Heat is floored at -1, and a negative cell is queued for removal after
                        // the enumeration ends.
                        cell.Heat = Mathf.Max(-1, cell.Heat - coolAmount);

                        if (cell.Heat < 0)
                        {
                            this._removalList.Add(cell);
                        }

                        if (frameCount % 1000 == 0)
                        {
                            yield return null;
                            frameCount = 0;
                        }
                    }
                }

                {
                    var frameCount = 0;

                    for (var i = 0; i < this._removalList.Count; i++)
                    {
                        frameCount++;

                        try
                        {
                            var removal = this._removalList[i];
                            // The cell is dropped from the map and every consumer is notified
                            // before it goes back to the pool.
                            this.PlayerActivityCells.Remove(removal.Cell);

                            for (int j = 0; j < this.Consumers.Count; j++)
                            {
                                this.Consumers[j].OnCellExpired(removal);
                            }

                            Singleton<ClassInstancePool>.Instance.ReleaseInstanceExplicit(removal);
                        }
                        catch (Exception e)
                        {
                            Debug.LogError("Exception in purge " + e.Message + " " + e.StackTrace);
                        }

                        if (frameCount % PlayersPerFrame == 0)
                        {
                            yield return null;
                            frameCount = 0;
                        }
                    }
                }

                this._removalList.Clear();

                // A ready consumer is activated, and the coroutine waits until it reports IsDone
                // before checking the next one.
                for (var i = 0; i < this.Consumers.Count; i++)
                {
                    var consumer = this.Consumers[i];
                    if (!consumer.IsReady())
                    {
                        continue;
                    }

                    consumer.Activate();

                    while(!consumer.IsDone())
                    { yield return null; }
                }
            }

            yield return null;
        }
    }

    private void HeatPlayer(PlayerStatManager player)
    {
        if (!player.gameObject.activeInHierarchy)
        {
            return;
        }

        var activeCell = GridManager.GetCell(player.RefCache.Transform.position);

        for(int i=0; i< _playerHeating.Length; i++)
        {
            HeatCell(activeCell + _playerHeating[i]);
        }
    }

    private void HeatCell(int cell)
    {
        PlayerActivityCell cellObject;

        // A cell seen for the first time is taken from the pool, registered, and announced to
        // consumers before its count rises.
        if (!this.PlayerActivityCells.TryGetValue(cell, out cellObject))
        {
            cellObject = Singleton<ClassInstancePool>.Instance.GetNewInstance<PlayerActivityCell>();
            this.PlayerActivityCells[cell] = cellObject;
            cellObject.Cell = cell;

            for (var i = 0; i < this.Consumers.Count; i++)
            {
                this.Consumers[i].OnCellActivated(cellObject);
            }
        }

        cellObject.PlayersInFrame++;
    }

    public delegate void CellStatusChangeDelegate(PlayerActivityCell cell);

    public void OnDrawGizmos()
    {
        if (this.PlayerActivityCells == null || GridManager == null || !IsDebug)
        {
            return;
        }

        using (var pairEnumerator = PlayerActivityCells.GetEnumerator())
        {
            while (pairEnumerator.MoveNext())
            {
                var cell = pairEnumerator.Current.Value;

                {
                    var cellCenter = this.GridManager.GetCellCenter(cell.Cell);
                    // The colour runs from blue at zero heat to red at three times
                    // MaxHeatPerPlayer, which is 1800 by default.
                    Gizmos.color = Color.Lerp(Color.blue, Color.red, Mathf.InverseLerp(0, MaxHeatPerPlayer * 3, cell.Heat));

                    // Cells are drawn flat at y 0, with the centre's second component used as z.
                    Gizmos.DrawCube(new Vector3(cellCenter.x, 0, cellCenter.y), new Vector3(this.GridManager.GRID_SIZE, 1, this.GridManager.GRID_SIZE));
                }
            }
        }
    }

    internal void Reset()
    {
        // Stops the coroutine and empties the map. Start then rebuilds the grid and restarts the
        // processing.
        StopAllCoroutines();
        this.PlayerActivityCells.Clear();
        Start();
    }

    [ContextMenu("Dump activity grid")]
    public void Dump()
    {
        // Context-menu action that logs each cell's index, current player count and heat in one
        // message.
        var dump = $"Dumping {this.PlayerActivityCells.Count} entries in player activity grid";

        using (var pairEnumerator = this.PlayerActivityCells.GetEnumerator())
        {
            while (pairEnumerator.MoveNext())
            {
                dump += $"\ncell:{pairEnumerator.Current.Value.Cell} players:{pairEnumerator.Current.Value.PlayersInFrame} heat:{pairEnumerator.Current.Value.Heat}";
            }
        }
        Debug.Log(dump);
    }
}
