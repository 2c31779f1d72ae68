/*
 * Packs a snapshot of server health into a pooled network bit stream, and on the receiving side
 * unpacks it into a ServerStatusFrame. The unpacked frame is also printed as a text report, logged
 * and put on the clipboard. The writer and reader must stay in step: each value is read back in
 * exactly the order and width it was written, so a change to one needs the same change to the
 * other. The remaining helpers look up parts of the player GameManager currently focuses, build
 * the config folder path, run console commands from a text file and map a network player to its
 * GameObject.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using UnityEngine;
using System.Text;

public static class GameManagerUtilities
{
    /// <summary>
    /// Plain holder for one decoded status snapshot; its field order here differs from the wire
    /// order, which only the reader and writer define.
    /// </summary>
    public class ServerStatusFrame
    {
        public float FPS;
        public double NetworkTrafficIn;
        public double NetworkTrafficOut;
        public int ConnectionCount;
        public int MaxConnections;
        public List<ClientData> Connections;
        public float LoadBalanceCycleRate;
        public int BitStreamsInUse;
        public uint UsedHeapSize;
        public int NetworkedObjects;
        public int AIEntities;
        public int Colliders;
        public float LoadBalanceGuaranteedCycleRate;
        public float MinFrameFPS;
        public float MaxFrameFPS;

        /// <summary>
        /// One entry per session; the reader fills every field except IsConnected, which keeps its
        /// default of false.
        /// </summary>
        public class ClientData
        {
            public Steamworks.CSteamID SteamId;
            public string PlayerName;
            public bool IsAdmin;
            public bool IsConnected;
            public int Ping;
            public string IP;
        }
    }

    public static BitStreamPooled FillServerstatusStream()
    {
        // The lease itself is returned after writing, so the caller decides when to send the
        // stream.
        BitStreamPooled bitStreamLease = HNetworkManager.Instance.BitStreamPool.GetNonBufferedRPCLease();
        uLink.BitStream bitStream = bitStreamLease.Stream;

        // write out basic FPS draw time style stats
        bitStream.WriteSingle(DumpFPS.Instance.GetFPS());
        bitStream.WriteSingle(DumpFPS.Instance.LastMin);
        bitStream.WriteSingle(DumpFPS.Instance.LastMax);
        bitStream.WriteSingle((float)LoadBalancer.Instance.CycleRate);
        bitStream.WriteSingle((float)LoadBalancerGuaranteed.Instance.CycleRate);

        Dictionary<uLink.NetworkPlayer, PlayerSession> sessions = GameManager.Instance.GetSessions();
        // Count and limit go out as 16-bit values; the reader widens them back to int and uses the
        // count to know how many client records follow.
        bitStream.WriteInt16((Int16)sessions.Count);
        bitStream.WriteInt16((Int16)uLink.Network.maxConnections);

        double networkTrafficIn = 0;
        double networkTrafficOut = 0;
        // Each session writes a fixed record of Steam id, name, admin flag, ping and external IP
        // while its per-second byte rates are summed; with two sessions receiving 100 and 300
        // bytes per second, networkTrafficIn becomes 400.
        foreach (KeyValuePair<uLink.NetworkPlayer, PlayerSession> kvp in sessions)
        {
            bitStream.WriteUInt64(kvp.Value.SteamId.m_SteamID);
            bitStream.WriteString(kvp.Value.Identity.Name);
            bitStream.WriteBoolean(kvp.Value.IsAdmin);
            bitStream.WriteInt32(kvp.Key.averagePing);
            bitStream.WriteString(kvp.Key.externalIP);

            networkTrafficIn += kvp.Key.statistics.bytesReceivedPerSecond;
            networkTrafficOut += kvp.Key.statistics.bytesSentPerSecond;
        }

        bitStream.WriteDouble(networkTrafficIn);
        bitStream.WriteDouble(networkTrafficOut);

        bitStream.WriteInt32(HNetworkManager.Instance.BitStreamPool.GetCountInUse());

        // A constant zero fills the slot the reader takes as UsedHeapSize, so that field always
        // arrives as 0 from this writer.
        bitStream.WriteUInt32(0u);

        // These three counts each scan the loaded scene for objects of the given type, so the cost
        // grows with scene size.
        bitStream.WriteInt32(UnityEngine.Object.FindObjectsOfType<HNetworkView>().Length);
        bitStream.WriteInt32(UnityEngine.Object.FindObjectsOfType<AIEntity>().Length);
        bitStream.WriteInt32(UnityEngine.Object.FindObjectsOfType<Collider>().Length);

        return bitStreamLease;
    }

    public static ServerStatusFrame ReadServerstatusStream(uLink.BitStream stream)
    {
        ServerStatusFrame serverStatus = new ServerStatusFrame();
        serverStatus.FPS = stream.ReadSingle();
        serverStatus.MinFrameFPS = stream.ReadSingle();
        serverStatus.MaxFrameFPS = stream.ReadSingle();
        serverStatus.LoadBalanceCycleRate = stream.ReadSingle();
        serverStatus.LoadBalanceGuaranteedCycleRate = stream.ReadSingle();

        // Read order mirrors FillServerstatusStream step by step, including the 16-bit width of
        // both counts.
        serverStatus.ConnectionCount = stream.ReadInt16();
        serverStatus.MaxConnections = stream.ReadInt16();
        serverStatus.Connections = new List<ServerStatusFrame.ClientData>(serverStatus.ConnectionCount);
        for (int i = 0; i < serverStatus.ConnectionCount; i++)
        {
            serverStatus.Connections.Add(new ServerStatusFrame.ClientData()
            {
                SteamId = new Steamworks.CSteamID(stream.ReadUInt64()),
                PlayerName = stream.ReadString(),
                IsAdmin = stream.ReadBoolean(),
                Ping = stream.ReadInt32(),
                IP = stream.ReadString(),
            });
        }

        serverStatus.NetworkTrafficIn = stream.ReadDouble();
        serverStatus.NetworkTrafficOut = stream.ReadDouble();

        serverStatus.BitStreamsInUse = stream.ReadInt32();
        serverStatus.UsedHeapSize = stream.ReadUInt32();

        serverStatus.NetworkedObjects = stream.ReadInt32();
        serverStatus.AIEntities = stream.ReadInt32();
        serverStatus.Colliders = stream.ReadInt32();

        // After decoding, the frame is turned into a readable report; its last line refers to the
        // clipboard copy done below.
        StringBuilder sb = new StringBuilder();
        sb.AppendLine(" ---- Server Status ---- ");
        sb.AppendLine(" FPS: " + serverStatus.FPS.ToString("F") + " (" + serverStatus.MinFrameFPS.ToString("F") + " - " + serverStatus.MaxFrameFPS.ToString("F") + ")");
        sb.AppendLine(" Load balancer cycle rate: " + serverStatus.LoadBalanceCycleRate.ToString("F"));
        sb.AppendLine(" Load Balance Guaranteed cycle rate: " + serverStatus.LoadBalanceGuaranteedCycleRate.ToString("F"));
        sb.AppendLine(" NetworkTrafficIn: " + serverStatus.NetworkTrafficIn.ToString("F"));
        sb.AppendLine(" NetworkTrafficOut: " + serverStatus.NetworkTrafficOut.ToString("F"));
        sb.AppendLine(" ConnectionCount: " + serverStatus.ConnectionCount + " / " + serverStatus.MaxConnections);
        sb.AppendLine(" BitStreamsInUse: " + serverStatus.BitStreamsInUse);
        sb.AppendLine(" UsedHeapSize: " + serverStatus.UsedHeapSize);
        sb.AppendLine(" NetworkedObjects: " + serverStatus.NetworkedObjects);
        sb.AppendLine(" AIEntities: " + serverStatus.AIEntities);
        sb.AppendLine(" Colliders: " + serverStatus.Colliders);
        sb.AppendLine(string.Empty);
        sb.AppendLine("    -CLIENTS- ");
        int currentIndex = 0;
        foreach (ServerStatusFrame.ClientData cd in serverStatus.Connections)
        {
            // Each client line shows its position in the list, then name, Steam id, IP and ping.
            sb.AppendLine(currentIndex+":  " + cd.PlayerName + " : " + cd.SteamId + " / " + cd.IP + "    " + cd.Ping );
            currentIndex++;
        }
        sb.AppendLine(" ---- End Server Status ---- ");
        sb.AppendLine("This text has been copied to your clipboard.");

        string dump = sb.ToString();
        Debug.Log(dump);
        // A throwaway TextEditor is used only to reach the clipboard: setting its text, selecting
        // all and calling Copy places the whole report there.
        TextEditor tempEditor = new TextEditor();
        tempEditor.text = dump;
        tempEditor.SelectAll();
        tempEditor.Copy();
        return serverStatus;
    }

    /// <summary>
    /// Gets the component of type 'T' attached to the player focused by the instance of GameManager
    /// </summary>
    public static T PlayerComponent<T>() where T : Component
    {
        // With no focused player there is nothing to search, so null is returned instead of
        // calling GetComponent.
        if (GameManager.Instance.FocusedPlayer == null)
        {
            return null;
        }

        return GameManager.Instance.FocusedPlayer.GetComponent<T>();
    }

    /// <summary>
    /// Returns the EntityReferenceCache of the player
    /// </summary>
    /// <returns></returns>
	public static EntityReferenceCache PlayerRefCache()
	{
		// Without a focused player there is no transform to look up, so null is returned before
		// the cache lookup.
		if ( GameManager.Instance.FocusedPlayer == null )
			return null;

		return RefTrackedBehavior<EntityReferenceCache>.GetByTransform( GameManager.Instance.FocusedPlayer.transform );
	}

	/// <summary>
	/// Gets the path to the configuration folder
	/// </summary>
	public static string GetConfigurationPath()
	{
	    // Ends with a slash so callers can append a file name directly to the returned path.
	    return $"{Application.dataPath}/config/";
	}

	/// <summary>
	/// Executes console commands from a text file
	/// </summary>
	public static void ExecuteFile(string autoExecPath)
	{
		string contents = System.IO.File.ReadAllText(autoExecPath, Encoding.Default);
		if(!string.IsNullOrEmpty(contents))
		{
			// Commands are separated by semicolons or newlines and empty pieces are dropped, so
			// "a;b\n\nc" runs a, b and c; with Windows line endings a carriage return stays on the
			// end of any command not closed by a semicolon.
			string[] commands = contents.Split(new string[] { ";",  "\n", ";\n", ";\r\n" },
				StringSplitOptions.RemoveEmptyEntries);
			foreach (string command in commands)
			{
				if (!string.IsNullOrEmpty(command))
				{
					// A failing command is logged with its text and the exception is rethrown,
					// which stops the remaining commands in the file.
					try
					{
						ConsoleManager.Instance.ExecuteCommand(command);
					}
					catch (Exception)
					{
					    Debug.LogError($"Error executing autoexec.cfg, line failed at '{command}'");
						throw;
					}
				}
			}
		}
	}
	
	public static GameObject GetPlayerEntity(uLink.NetworkPlayer sender)
	{
        // Relies on the player's localData holding its GameObject; any other value, or none,
        // yields null.
        return sender.localData as GameObject;
	}
}
