/*
 * Tracks a grid of pipe cells and machine end points, keyed by packed cell ids, and routes liquid
 * through them. RegisterCell stores each pipe's open sides after rotating them into world
 * directions; end points are registered separately. SendLiquidPacket floods outward from the cell
 * next to a source, collecting every reachable input end point and every open pipe end. It then
 * splits the packet evenly across them, retrying up to three times when end points accept less.
 * Open pipe ends spawn or refresh a networked ExposedPipeEffect. That effect stops being tracked
 * when it reports it is expiring, and is destroyed when its cell is registered as a pipe.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MachineNetworkManager : Singleton<MachineNetworkManager>
{
    /// <summary>
    /// Pipe cells by packed cell id, holding world-space open sides and a traversal cost.
    /// </summary>
    private readonly Dictionary<long, MachineNetworkCellData> _networkCellData;
    private readonly Dictionary<long, MachineNetworkEndPoint> _networkEndPoints;
    /// <summary>
    /// Effects shown at open pipe ends, keyed by the open neighbouring cell.
    /// </summary>
    private readonly Dictionary<long, ExposedPipeEffect> _activeExposedPipes;

    /// <summary>
    /// Direction codes 0 to 5 index these arrays: 0 is +z, 1 is -y, 2 is -z, 3 is +y, 4 is -x and 5
    /// is +x. The offsets are the same unit steps in packed-cell form.
    /// </summary>
    public readonly long[] AdjacentListOffsets;

    /// <summary>
    /// The opposite direction for each code. For example, 0 (+z) maps to 2 (-z), and 4 (-x) maps to
    /// 5 (+x).
    /// </summary>
    public readonly byte[] InverseAdjacentListCodes;

    /// <summary>
    /// Search scratch state, cleared at the start of each SendLiquidPacket and shared between
    /// calls, so calls must not overlap.
    /// </summary>
    private readonly Dictionary<long, PipePathNode> _openNodes = new Dictionary<long, PipePathNode>();
    private readonly Dictionary<long, PipePathNode> _closedNodes = new Dictionary<long, PipePathNode>();
    public Vector3[] AdjacentListVectors;
    /// <summary>
    /// Effect rotation for each direction code. Each looks the opposite way, for example code 0
    /// (+z) uses LookRotation(back).
    /// </summary>
    public Quaternion[] QuaternionCodeList;
    public NetworkInstantiateConfig ExposedPipeEffectObject;

    /// <summary>
    /// Cost is the summed cell cost reached from the first pipe cell; the first cell's own cost is
    /// not included.
    /// </summary>
    private struct PipePathNode
    {
        public long Cell;
        public float Cost;
        public MachineNetworkCellData CellData;
    }

    public MachineNetworkManager()
    {
        _networkCellData = new Dictionary<long, MachineNetworkCellData>();
        _networkEndPoints = new Dictionary<long, MachineNetworkEndPoint>();
        _activeExposedPipes = new Dictionary<long, ExposedPipeEffect>();
        AdjacentListVectors = new[]
        {
            new Vector3(0, 0, 1),
            new Vector3(0, -1, 0),
            new Vector3(0, 0, -1),
            new Vector3(0, 1, 0),
            new Vector3(-1, 0, 0),
            new Vector3(1, 0, 0),
        };

        AdjacentListOffsets = new[]
        {
            ConstructionUtilities.GetCellOffsetRaw(AdjacentListVectors[0]),
            ConstructionUtilities.GetCellOffsetRaw(AdjacentListVectors[1]),
            ConstructionUtilities.GetCellOffsetRaw(AdjacentListVectors[2]),
            ConstructionUtilities.GetCellOffsetRaw(AdjacentListVectors[3]),
            ConstructionUtilities.GetCellOffsetRaw(AdjacentListVectors[4]),
            ConstructionUtilities.GetCellOffsetRaw(AdjacentListVectors[5]),
        };

        InverseAdjacentListCodes = new byte[] {2, 3, 0, 1, 5, 4};

        QuaternionCodeList = new Quaternion[]
        {
            Quaternion.LookRotation(Vector3.back),
            Quaternion.LookRotation(Vector3.up),
            Quaternion.LookRotation(Vector3.forward),
            Quaternion.LookRotation(Vector3.down),
            Quaternion.LookRotation(Vector3.right),
            Quaternion.LookRotation(Vector3.left),
        };
    }

    /// <summary>
    /// Returns the packet with Amount set to what was delivered, counting dangling ends as
    /// consuming their share. Returns null when requiresConnection is set and the neighbouring cell
    /// has neither a pipe facing back nor an end point.
    /// </summary>
    public LiquidPacket SendLiquidPacket(long sourceCell, byte directionCode, LiquidPacket packet,
        bool requiresConnection = true)
    {
        var outputs = new List<LogicalResourceConnection>();
        // next is the side of the neighbour that must face back towards the source.
        byte next = InverseAdjacentListCodes[directionCode];
        long nextCell = AddDirectionCode(sourceCell, directionCode);

        _closedNodes.Clear();
        _openNodes.Clear();

        // The neighbour joins the search only if it is a pipe whose matching side is open.
        if (!_networkCellData.TryGetValue(nextCell, out MachineNetworkCellData adjacent) ||
            !adjacent.AdjacentConnections[next])
        {
            // An adjacent end point is used only if it has an input slot. An output-only end point
            // yields no outlets, the distribution loop then does nothing, and the returned Amount
            // is 0.
            if (_networkEndPoints.TryGetValue(nextCell, out MachineNetworkEndPoint endPoint))
            {
                if (endPoint.PortData.InputSlot)
                {
                    outputs.Add(new LogicalResourceConnection()
                    {
                        EndPoint = endPoint,
                        Distance = 0
                    });
                }
            }
            else
            {
                // Without a connection requirement, the empty neighbouring cell itself becomes a
                // dangling outlet.
                if (requiresConnection) return null;

                outputs.Add(new LogicalResourceConnection()
                {
                    DanglingCell = nextCell,
                    Distance = 0,
                    Direction = directionCode
                });
            }
        }
        else
        {
            _openNodes.Add(nextCell, new PipePathNode()
            {
                Cell = nextCell,
                CellData = adjacent,
                Cost = 0
            });
        }

        // Nodes are taken through First() rather than by lowest cost, so an outlet's Distance is
        // the cost along whichever path reached it first.
        while (_openNodes.Count > 0) //until there are ends
        {
            PipePathNode bestNode = _openNodes.First().Value;
            _openNodes.Remove(bestNode.Cell);

            for (byte i = 0; i < bestNode.CellData.AdjacentConnections.Length; i++)
            {
                // Only the sides this pipe has open are followed.
                if (!bestNode.CellData.AdjacentConnections[i]) continue;

                long nextConnectableCell = AddDirectionCode(bestNode.Cell, i);
                byte inverse = InverseAdjacentListCodes[i];

                //If there is no valid connection.
                if (!_networkCellData.TryGetValue(nextConnectableCell, out MachineNetworkCellData nextCellData) ||
                    !nextCellData.AdjacentConnections[inverse])
                {
                    // The side leading back to the source is skipped, so the source is never
                    // listed as an outlet.
                    if (nextConnectableCell == sourceCell)
                        continue;

                    // An end point without an input slot is ignored. Any other side whose
                    // neighbour is neither a pipe facing back nor an end point becomes a dangling
                    // outlet at that cell, with the direction it opens towards.
                    if (_networkEndPoints.TryGetValue(nextConnectableCell, out MachineNetworkEndPoint endPoint))
                    {
                        if (endPoint.PortData.InputSlot)
                            outputs.Add(new LogicalResourceConnection()
                            {
                                EndPoint = endPoint,
                                Distance = bestNode.Cost
                            });
                    }
                    else
                    {
                        outputs.Add(new LogicalResourceConnection()
                        {
                            DanglingCell = nextConnectableCell,
                            Distance = bestNode.Cost,
                            Direction = i
                        });
                    }
                    continue;
                }
                //End of checking.

                float f = bestNode.Cost + nextCellData.Cost;

                // Cells already queued or visited are not added again, so each pipe cell is
                // expanded once and keeps the first cost it was given.
                if (_openNodes.TryGetValue(nextConnectableCell, out PipePathNode nextNode))
                continue;

                if (_closedNodes.TryGetValue(nextConnectableCell, out nextNode))
                    continue;

                _openNodes.Add(nextConnectableCell, new PipePathNode()
                {
                    Cell = nextConnectableCell,
                    Cost = f,
                    CellData = nextCellData
                });
            }
            // Recorded as visited so later neighbours will not queue it again.
            _closedNodes.Add(bestNode.Cell, bestNode);
        }
        #region Connection
        float totalDistance = 0;
        for (int i = 0; i < outputs.Count; i++)
            totalDistance += outputs[i].Distance;

        // Amount is overwritten during distribution, so the original value is kept here.
        float initialAmount = packet.Amount;
        float totalRemainingAmount = initialAmount;

        // try several times because there can be rounding issues that results in ~1 units not being consumed
        // but only try a limited number of times in the case of getting stuck in an infinite
        // push-pull-push cycle between two machines
        for (int retry = 0; retry < 3; retry++)
        {
            // Example: 90 units reach outlets A (which takes 30), B (which takes 10) and a
            // dangling C. On retry 0 each is offered 30, so 20 remain and B is dropped. On retry
            // 1, A and C are offered 10 each, nothing remains, and the returned Amount is 90.
            float currentRemainingAmount = totalRemainingAmount;
            // The remainder is split evenly over the outlets still listed.
            float toDistribute = currentRemainingAmount / outputs.Count;

            for (int i = 0; i < outputs.Count; i++)
            {
                LogicalResourceConnection connection = outputs[i];

                if (connection.EndPoint == null)
                {
                    if (retry == 0)
                    {
                        //give the pipes assumption that the dangling pipes have consumed the liquid so
                        //reservoirs can start refilling
                        //unlike normal pipes giving dangling pipes a false value doesn't cause any strange behavior so
                        //we only need to do it once
                        if (_activeExposedPipes.TryGetValue(connection.DanglingCell, out ExposedPipeEffect pipeEffect))
                        {
                            pipeEffect.Refresh();
                        }
                        else
                        {
                            // Spawned at the dangling cell, turned by QuaternionCodeList for the
                            // open direction, and tracked so that later packets only refresh it.
                            GameObject instance = Singleton<HNetworkManager>.Instance.NetInstantiate(
                                ExposedPipeEffectObject, 
                                ConstructionUtilities.GetVectorFromCell(connection.DanglingCell),
                                QuaternionCodeList[connection.Direction], 
                                GameManager.GetSceneTime(),
                                ushort.MaxValue);

                            pipeEffect = instance.GetComponent<ExposedPipeEffect>();
                            _activeExposedPipes[connection.DanglingCell] = pipeEffect;
                            pipeEffect.Refresh();
                        }
                    }

                    // Dangling outlets count their whole share as consumed on every retry, not
                    // only on the first.
                    totalRemainingAmount -= toDistribute;
                    continue;
                }

                packet.Amount = toDistribute;
                float acceptAmount = connection.EndPoint.Handler.AcceptLiquid(connection.EndPoint.PortData, packet);
                // An end point that takes less than it was offered is treated as full for this
                // packet and dropped from later retries. The i-- keeps the loop on the element
                // that shifted into this slot.
                if (acceptAmount < toDistribute)
                {
                    outputs.RemoveAt(i);
                    i--;
                }

                totalRemainingAmount -= acceptAmount;
            }

            if (totalRemainingAmount < 1f) break; // avoid floating-point epsilon issues
        }

        // Delivered amount = initial minus what is left, including the shares counted for dangling
        // ends.
        packet.Amount = initialAmount - totalRemainingAmount;

        return packet;
        #endregion
    }

    /// <summary>
    /// Copies the template's open sides into a fresh record, rotating each side into world space,
    /// and replaces any earlier record for the cell. Any exposed-pipe effect at the cell is
    /// destroyed, because the cell is now a pipe.
    /// </summary>
    public void RegisterCell(MachineNetworkCellData data, long cell, Quaternion rotation)
    {
        var newData = new MachineNetworkCellData();

        byte directionKey;
        for (directionKey = 0; directionKey < data.AdjacentConnections.Length; directionKey++)
        {
            if (data.AdjacentConnections[directionKey])
                newData.AdjacentConnections[RotateDirectionKey(directionKey, rotation)] = true;
        }

        _networkCellData[cell] = newData;

        if (_activeExposedPipes.TryGetValue(cell, out ExposedPipeEffect exposedPipe))
        {
            exposedPipe.Destroy();
        }
    }

    public void UnRegisterCell(long cell)
    {
        _networkCellData.Remove(cell);
    }

    /// <summary>
    /// Rotates a direction code's unit vector and maps the result back to a code. For example, code
    /// 0 (+z) under a 90° turn about y becomes +x, which is code 5.
    /// </summary>
    public byte RotateDirectionKey(byte key, Quaternion rotation)
    {
        return GetDirectionKeyFromVector(rotation * AdjacentListVectors[key]);
    }

    /// <summary>
    /// Checks x, then y, then z against ±0.1, and the first axis past the threshold wins. For
    /// example, (0.5, 0.9, 0) gives 5. A near-zero vector maps to 0.
    /// </summary>
    public static byte GetDirectionKeyFromVector(Vector3 key)
    {
        if (key.x > 0.1) return 5;
        if (key.x < -0.1) return 4;
        if (key.y > 0.1) return 3;
        if (key.y < -0.1) return 1;
        if (key.z > 0.1) return 0;
        if (key.z < -0.1) return 2;

        return 0;
    }

    /// <summary>
    /// Replaces any end point already registered at the cell.
    /// </summary>
    public void RegisterEndPoint(MachineNetworkEndPoint data, long cell)
    {
        _networkEndPoints[cell] = data;
    }

    public void UnRegisterEndPoint(long cell)
    {
        _networkEndPoints.Remove(cell);
    }

    /// <summary>
    /// Converts both the cell and the offset back to vectors and packs their sum again, instead of
    /// adding the packed values.
    /// </summary>
    public long AddDirectionCode(long cell, byte directionCode)
    {
        return ConstructionUtilities.GetCell(
            ConstructionUtilities.GetVectorFromCell(cell)
            + ConstructionUtilities.GetVectorFromCell(AdjacentListOffsets[directionCode])
        );
    }

    public long AddInverseDirectionCode(long cell, byte directionCode)
    {
        // Steps one cell in the direction opposite the given code.
        return AddDirectionCode(cell, InverseAdjacentListCodes[directionCode]);
    }

    public void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        foreach (var i in _networkEndPoints)
        {
            Gizmos.DrawCube(ConstructionUtilities.GetVectorFromCell(i.Key), Vector3.one * 0.3f);
        }
    }

    /// <summary>
    /// Tracking is removed by the cell of the effect's position, so a later packet reaching that
    /// open end spawns a new effect.
    /// </summary>
    public void ExposedPipeExpiring(ExposedPipeEffect effect)
    {
        _activeExposedPipes.Remove(ConstructionUtilities.GetCell(effect.transform.position));
    }

    /// <summary>
    /// Only the tracking data is dropped; existing effect objects are not destroyed here.
    /// </summary>
    public void ClearData()
    {
        _networkCellData.Clear();
        _networkEndPoints.Clear();
        _activeExposedPipes.Clear();
    }
}
