/*
 * Turns per-RPC call and byte counters into per-second rates on the server and sends them to one
 * admin client, which prints a sorted report. RequestLogging sets that admin as the target. On
 * each SlowUpdate tick, the rates come from every pooled network object and every manually
 * registered view, and each counter set gets ResetFrame after it is read. SendResults then ships
 * the rows to AcceptProfilerData on the target. StopLogging or a disconnect ends the cycle.
 * ViewLogger is separate: it keeps timestamped text rows per view id and dumps one view on
 * request.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using uLink;
using NetworkPlayer = uLink.NetworkPlayer;
using Network = uLink.Network;
using BitStream = uLink.BitStream;
using NetworkMessageInfo = uLink.NetworkMessageInfo;
using RPC = uLink.RPC;

public class ViewLogData
{
    public List<ViewLogRow> Rows;

    public ViewLogData()
    {
        this.Rows = new List<ViewLogRow>();
    }
}

public class ViewLogger
{
    /// <summary>
    /// Keyed by the raw integer view id, and an entry is created when the first row for that id is
    /// logged.
    /// </summary>
    public Dictionary<int, ViewLogData> ViewLogs;
    public bool Enabled;
    public ViewLogger()
    {
        this.ViewLogs = new Dictionary<int, ViewLogData>();
    }

    /// <summary>
    /// Because of the Conditional attribute, calls to this overload are compiled out unless
    /// UNITY_EDITOR is defined; the int overload has no such attribute.
    /// </summary>
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public void AddLogRow(HNetworkViewID viewId, string value)
    {
        if (!Enabled) return;
        AddLogRow(viewId.Id, value);
    }

    public void AddLogRow(int id, string value)
    {
        if (!Enabled) return;
        ViewLogData viewLogData;

        if (!this.ViewLogs.TryGetValue(id, out viewLogData))
        {
            viewLogData = new ViewLogData();
            this.ViewLogs[id] = viewLogData;
        }

        viewLogData.Rows.Add(
            new ViewLogRow
            {
                CreateTime = Time.time,
                Description = value
            });
    }

    public void LogDeferredSpawn(HNetworkViewID viewId, NetworkPlayer player)
    {
        if (!Enabled) return;
    }

    internal void AddLogRow(HNetworkViewID viewId, string operation, uLink.NetworkPlayer player)
    {
        if (!Enabled) return;
    }

    internal void AddLogRow(HNetworkViewID viewId, string operation, string append)
    {
        if (!Enabled) return;
    }

    internal void AddLogRow(HNetworkViewID viewId, string operation, int append)
    {
        if (!Enabled) return;
    }

    internal void AddLogRow(HNetworkViewID viewId, string operation, GameObject append)
    {
        if (!Enabled) return;
    }

    /// <summary>
    /// The dictionary indexer throws KeyNotFoundException if no row was ever logged for viewId, for
    /// example while Enabled was false.
    /// </summary>
    public void DumpView(int viewId)
    {
        ViewLogData viewLogData = this.ViewLogs[viewId];

        System.Text.StringBuilder builder = new System.Text.StringBuilder("VIEWID: " + viewId + "\n");

        foreach (var row in viewLogData.Rows)
        {
            // The time is formatted with F and left-aligned in a six-character column, so 3.5
            // prints as "3.50" plus padding, then " | " and the description.
            builder.AppendLine(string.Format("{0,-6} | {1}", row.CreateTime.ToString("F"), row.Description));
        }

        Debug.Log(builder.ToString());
    }
}

public class HNetworkProfiler : SingletonSlowUpdater<HNetworkProfiler>
{
    [Serializable]
    public class HProfilerResult
    {
        public string RPCName;
        public float CallsPerSecond;
        public float BytesPerSecond;
        public float MaxSizeBytes;
        public float MinSizeBytes;
        public string ItemName;
    }

    public List<HProfilerResult> Results = new List<HProfilerResult>();

    private float _lastUpdate;
    /// <summary>
    /// Holds views added through RegisterManualView, whose counters are read from their
    /// SourceConfig rather than from the pools; the HashSet ignores a repeated registration.
    /// </summary>
    private HashSet<HNetworkView> ManualViews = new HashSet<HNetworkView>();

    public NetworkPlayer LoggingTarget;

    public override float SlowUpdate(float tickSizes)
    {
        float current = Time.time;
        // With no live target, the timestamp still advances, so the first rates after logging
        // starts are measured against the last idle tick.
        if (LoggingTarget == NetworkPlayer.unassigned || !LoggingTarget.isConnected)
        {
            LoggingTarget = NetworkPlayer.unassigned;
            _lastUpdate = current;
            return 1f;
        }

        // Each rate is a counter divided by the elapsed seconds, so 4096 bytes and 20 calls over 2
        // seconds give 2048 bytes/s and 10 calls/s.
        float timeSinceLast = current - _lastUpdate;

        var viewIter = Singleton<NetworkObjectPool>.Instance.GetPools().GetEnumerator();
        Results.Clear();
        // Each source has its own try block, so an exception while reading the pools still lets
        // the manual views be reported and the results sent.
        try
        {
            while (viewIter.MoveNext())
            {
                var curView = viewIter.Current;
                var profilingData = curView.Value.NetworkProfilerData;

                foreach (var kvp in profilingData)
                {
                    var value = kvp.Value;

                    HProfilerResult result = new HProfilerResult
                    {
                        BytesPerSecond = value.DataAccumulator / timeSinceLast,
                        CallsPerSecond = value.CallAccumulator / timeSinceLast,
                        MaxSizeBytes = value.MaxCallSize,
                        MinSizeBytes = value.MinCallSize,
                        RPCName = value.MethodName,
                        ItemName = value.ObjectName,
                    };
                    value.ResetFrame();
                    Results.Add(result);
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
        
        try
        {
            foreach (var view in ManualViews)
            {
                // The Unity null check also skips views whose object was destroyed but which are
                // still in the set, and views without a SourceConfig are skipped too.
                if (view == null || view.SourceConfig == null)
                {
                    continue;
                }

                var profilingData = view.SourceConfig.NetworkProfilerData;

                foreach (var kvp in profilingData)
                {
                    var value = kvp.Value;

                    HProfilerResult result = new HProfilerResult
                    {
                        BytesPerSecond = value.DataAccumulator / timeSinceLast,
                        CallsPerSecond = value.CallAccumulator / timeSinceLast,
                        MaxSizeBytes = value.MaxCallSize,
                        MinSizeBytes = value.MinCallSize,
                        RPCName = value.MethodName,
                        ItemName = value.ObjectName,
                    };
                    value.ResetFrame();
                    Results.Add(result);
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }

        SendResults();

        _lastUpdate = current;

        return 1f;
    }

    /// <summary>
    /// Wire format is an Int32 row count, then for each row ItemName, RPCName and the four floats
    /// in this order; AcceptProfilerData must read in exactly the same order.
    /// </summary>
    private void SendResults()
    {
        var bitstream = HNetworkManager.Instance.BitStreamPool.GetNonBufferedRPCLease();
        bitstream.Stream.WriteInt32(Results.Count);

        foreach (var row in Results)
        {
            bitstream.Stream.WriteString(row.ItemName);
            bitstream.Stream.WriteString(row.RPCName);
            bitstream.Stream.WriteSingle(row.BytesPerSecond);
            bitstream.Stream.WriteSingle(row.CallsPerSecond);
            bitstream.Stream.WriteSingle(row.MaxSizeBytes);
            bitstream.Stream.WriteSingle(row.MinSizeBytes);
        }

        RPCS("AcceptProfilerData", LoggingTarget, false, bitstream);
    }

    [RPC]
    public void AcceptProfilerData(BitStream stream)
    {
        // Only the client side prints the report; a server that receives this call returns without
        // reading the stream.
        if (Network.isServer) return;

        int count = stream.ReadInt32();

        Results.Clear();

        StringBuilder builder = new StringBuilder();

        for (int i = 0; i < count; ++i)
        {
            HProfilerResult result = new HProfilerResult
                {
                    ItemName = stream.ReadString(),
                    RPCName = stream.ReadString(),
                    BytesPerSecond = stream.ReadSingle(),
                    CallsPerSecond = stream.ReadSingle(),
                    MaxSizeBytes = stream.ReadSingle(),
                    MinSizeBytes = stream.ReadSingle(),
                };

            Results.Add(result);
        }

        // Rows are sorted ascending by bytes per second, so the heaviest traffic prints last, and
        // rows with no calls are left out. For example, 1530.6 B/s and 12.34 calls/s print as
        // DATA(1531) CALLS(12.3).
        var sortedResults = Results.OrderBy(x => x.BytesPerSecond).ToList();
        for (int i = 0; i < sortedResults.Count; ++i)
        {
            var curResult = sortedResults[i];
            if (curResult.CallsPerSecond <= 0)
            {
                continue;
            }

            builder.AppendFormat(
                "{0}.{1}: DATA({2}) CALLS({3}) MAX({4}) MIN({5})\n",
                curResult.ItemName,
                curResult.RPCName,
                Mathf.RoundToInt(curResult.BytesPerSecond),
                curResult.CallsPerSecond.ToString("F1"),
                Mathf.RoundToInt(curResult.MaxSizeBytes),
                Mathf.RoundToInt(curResult.MinSizeBytes));
        }
        
        Debug.Log(builder);
    }

    [RPC]
    public void RequestLogging(NetworkMessageInfo info)
    {
        // Only IsAdmin sessions can start logging, and a new request replaces any earlier target,
        // so only one admin gets reports at a time.
        if (!Singleton<GameManager>.Instance.GetSession(info.sender).IsAdmin)
        {
            return;
        }

        Debug.Log("Logging enabled");
        LoggingTarget = info.sender;
    }

    [RPC]
    public void StopLogging(NetworkMessageInfo info)
    {
        if (!Singleton<GameManager>.Instance.GetSession(info.sender).IsAdmin)
        {
            return;
        }

        // An admin can stop only its own stream; a stop from any other sender leaves the current
        // target in place.
        if (info.sender == LoggingTarget)
        {
            Debug.Log("Logging disabled");
            LoggingTarget = NetworkPlayer.unassigned;
        }
    }

    [RPC]
    public void ChangeFrequency(float frequency, NetworkMessageInfo info)
    {
        // The tick rate changes only when this runs on the server and the request comes from an
        // admin.
        if (!Network.isServer)
        {
            return;
        }

        if (!Singleton<GameManager>.Instance.GetSession(info.sender).IsAdmin)
        {
            return;
        }

        ThinksPerSecond = frequency;
    }

    internal void RegisterManualView(HNetworkView newViewData)
    {
        this.ManualViews.Add(newViewData);
    }
}
