/*
 * Server settings with their default values, plus a small subset that the server sends to clients
 * over a uLink BitStream. The stream carries no field names, so WriteToStreamForClient and
 * ReadFromStreamForClient must keep the same order and types: a boolean, a boolean, a string and a
 * boolean.
 */
using uLink;
using UnityEngine;

public class ServerConfig
{
    public string Map;

    public EServerGameMode Mode;

    public int Tag;

    public bool EnforceEac;

    public bool AutoWipe;

    public bool BHopFriction;

    public string FriendlyMapName;

    public string ServerAccountToken;

    public bool AggressiveEmptyRestart;

    public bool CreativeMode;

    public bool ReliableVoicePackets;

    public bool GrantAllClientHints;

    public bool ClientRPCLog;

    public string GameName = "New Hurtworld Server";

    public int Port = 12871;

    public int MasterServerPort = 12881;

    public int MaxPlayers = 50;

    public int ConnectionQueueSize = 20;

    public int TargetFPS = -1;

    public float FrameBudget = 100f;

    public float AutoBackupInterval = -1f;

    public float CombatLogTimeout = 5f;

    public int WipeInterval = -1;

    public int MaxPing = 9999;

    public string BoundIP = string.Empty;

    public float AfkKickTime = 900f;

    public float DeferredSpawnFrameBudget = 5f;

    public bool AutosaveEnabled = true;

    /// <summary>
    /// When left empty, GetSavePath falls back to the folder above the data folder. A set value is
    /// used as given, so it must end with a separator.
    /// </summary>
    public string SavePath = string.Empty;

    public int AntilagRewindAllowance = 12;

    public bool FriendlyFire = true;

    public bool MapEnabled = true;

    public string MapURL = string.Empty;

    public string GreetingMessage = string.Empty;

    public int StructureDownloadRateLimit = 60000;

    public int TimeLockStartHour = -1;

    public int TimeLockShutdownHour = -1;

    public int SpawnerCellUpdatesPerFrame = 20;

    public float ChatSpamBudget = 500f;

    public bool ChatConnectionMessagesEnabled = true;

    public bool ChatDeathMessagesEnabled = true;

    public bool ItemPingEnabled = true;

    public float AmberProtectionBurnPercent = 0.2f;

    public float MinSpikeDebugTime = 5f;

    public int MaxStarterBaseDeployments = 5;

    public ServerConfig()
    {
    }

    /// <summary>
    /// Only these four fields are sent to clients; every other setting stays on the server.
    /// </summary>
    public void WriteToStreamForClient(BitStream stream)
    {
        stream.WriteBoolean(this.BHopFriction);
        stream.WriteBoolean(this.MapEnabled);
        stream.WriteString(this.MapURL);
        stream.WriteBoolean(this.ItemPingEnabled);
    }

    /// <summary>
    /// Reads in exactly the order they were written. A field added to one method must be added at
    /// the same position in the other, or every later value will be misread.
    /// </summary>
    public void ReadFromStreamForClient(BitStream stream)
    {
        this.BHopFriction = stream.ReadBoolean();
        this.MapEnabled = stream.ReadBoolean();
        this.MapURL = stream.ReadString();
        this.ItemPingEnabled = stream.ReadBoolean();
    }
}
