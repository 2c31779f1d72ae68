/*
 * Runs the game's text console: it keeps a rolling history of log lines, copies every Unity log
 * message into that history, and turns typed commands into actions on game, server-config,
 * network, inventory and display singletons. Commands arrive by three routes: direct
 * ExecuteCommand calls, admin chat commands forwarded by ChatManagerServer, and the RCON RPC sent
 * from a connected client. ExecuteCommandRaw lowercases and splits each command, offers it to an
 * Oxide hook first, then dispatches on the first word through one long if/else chain. While an
 * RCON command runs, AppendLine also copies output into a capture buffer, and that buffer is sent
 * back to the requesting client through AppendServerLog.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using Modding;
using Oxide.Core;
using Rewired;
using uLink;
using Steamworks;
using UnityEngine.Profiling;
using ParadoxNotion;

/// <summary>
/// Reached through the Singleton base's Instance property. All state is per instance: the history
/// buffer and its head index, plus three RCON fields (the capture buffer, the capture flag and the
/// requesting session) that are set and cleared around each RCON call.
/// </summary>
public class ConsoleManager : Singleton<ConsoleManager>, UnityEngine.EventSystems.IEventSystemHandler
{
	/// <summary>
	/// Write position for the next history line. AppendLine post-increments it, so the first line
	/// goes to index 0, the next to 1, and so on. It is only ever increased here; mapping it onto
	/// the 200-entry buffer is left to HistoryBufferSeq.
	/// </summary>
	int _headLineIndex;

    /// <summary>
    /// History of every line passed to AppendLine, in arrival order, written through GetForSave
    /// with the running head index.
    /// </summary>
    public HistoryBufferSeq<LogLine> LogLines;

    /// <summary>
    /// Both buffers are built in the constructor, so they exist before Start subscribes to logging
    /// and before any RCON call can append to the capture buffer.
    /// </summary>
    public ConsoleManager()
    {
        LogLines = new HistoryBufferSeq<LogLine>(200);

        _tempCapture = new StringBuilder();
    }

    /// <summary>
    /// Static shortcut for code that has no reference to the console; it forwards to the
    /// singleton's AppendLine, which both logs the text through Debug.Log and stores it in the
    /// history.
    /// </summary>
    public static void SendLog(string log)
    {
        Instance.AppendLine(log);
    }

	void Start()
	{
        // From here on every Unity log message, whatever its source, is passed to CaptureLog and
        // through it to AppendLine.
        Application.logMessageReceived += CaptureLog;

        // Admin chat commands are routed only if the chat server singleton already exists when
        // Start runs; a chat manager created later is not subscribed here.
        if (ChatManagerServer.HasInstance())
        {
            ChatManagerServer.Instance.OnClientCommandReceived += OnClientCommandReceived;
        }
	}

    /// <summary>
    /// Chat-command entry point. Only sessions flagged as admin get through; other senders are
    /// dropped without a reply. _rconSender is not set on this path, so commands that need it, such
    /// as teleforward, refuse to run.
    /// </summary>
    void OnClientCommandReceived(PlayerIdentity playerIdentity, string s)
    {
        if (!playerIdentity.ConnectedSession.IsAdmin)
        {
            return;
        }
        
        ExecuteCommand(s);
    }

    /// <summary>
    /// Turns a Unity log callback into a history line. Warnings and errors are wrapped in rich-text
    /// colour tags, exceptions are recorded by stack trace rather than message, and every other
    /// type (Log, Assert) is stored as plain text.
    /// </summary>
    public void CaptureLog(string condition, string stackTrace, LogType type)
    {
        if (type == LogType.Warning)
        {
            AppendLine("<color=yellow>" + condition + "</color>");
        }
        else if (type == LogType.Error)
        {
            AppendLine("<color=red>" + condition + "</color>");
        }
        else if (type == LogType.Exception)
        {
            // For exceptions only the stack trace is kept, not the condition text that carries the
            // exception message.
            AppendLine(stackTrace);
        }
        else
        {
            AppendLine(condition);
        }
    }

    /// <summary>
    /// Public entry point for local and chat commands. Any exception thrown by a handler, including
    /// those rethrown on purpose by dumpview, dumpentids, maxplayers, connectionqueuesize,
    /// servername and targetfps, ends up here as a single log line and is not passed on to the
    /// caller.
    /// </summary>
    public void ExecuteCommand(string pCommand)
    {
        try
        {
            ExecuteCommandRaw(pCommand);
        }
        catch (Exception e)
        {
            Debug.Log("Exception executing command: " + e.Message + "\n" + e.StackTrace);
        }
    }

    /// <summary>
    /// Parses one command line and runs the matching handler. RCON calls this directly with its own
    /// catch so that failures can be copied into the reply; everything else reaches it through
    /// ExecuteCommand.
    /// </summary>
    void ExecuteCommandRaw(string pCommand)
    {
        // Null and empty strings are ignored before any parsing, so no hook or handler sees them.
        if (string.IsNullOrEmpty(pCommand))
        {
            return;
        }

        pCommand = pCommand.Trim();

        // Keywords are matched against the lowercased copy, so command names are case-insensitive:
        // "SaveServer" and "saveserver" reach the same branch.
        string lower = pCommand.ToLower();
        string[] splitList = ConsoleUtilities.SplitArgs(lower);
        // The second split keeps the original casing. Handlers that store case-sensitive text
        // (paths, URLs, keys, tokens, preference names) read from raw, while matching and numeric
        // parsing use splitList.
        string[] raw = ConsoleUtilities.SplitArgs(pCommand);

        // Gives Oxide plugins the first look at the trimmed, original-case command together with
        // the RCON session (null outside RCON). Any non-null return means a plugin took the
        // command, and none of the built-in handlers below run.
        object hookResult = Interface.CallHook("IOnCommand", pCommand, _rconSender);

        if (hookResult != null)
        {
            return;
        }

        // Dispatch chain: each branch compares the first token, and the first match wins. Most
        // handlers wrap their parsing in try/catch and print a usage line when arguments are
        // missing or malformed, because indexing past splitList or a failed Parse throws there.
        if (splitList[0] == "connect")
        {
            try
            {
                // A colon after at least one character selects host:port form. For example
                // "connect somehost:5000" splits into "somehost" and 5000; a host with no colon
                // falls through to the fixed default port below.
                if (splitList[1].IndexOf(":") > 0)
                {
                    string[] split = splitList[1].Split(new []{':'});
                    int port = int.Parse(split[1]);
                    GameManager.Instance.Connect(split[0], port);
                }
                else
                {
                    GameManager.Instance.Connect(splitList[1], 12871);
                }
            }
            catch
            {
                // Reached for a missing argument, a non-numeric port or anything thrown by
                // Connect.
                Debug.Log("Invalid format, host must be of the format 192.168.1.1:123");
            }
        }
        else if (splitList[0] == "loadmod")
        {
            try
            {
                // Every token after the keyword is a workshop ID. Convert.ToUInt64 throws on
                // non-numeric text, which jumps to the usage message and skips the remaining IDs.
                for (int i = 1; i < splitList.Length; i++)
                {
                    var modID = splitList[i];
                    var modIDVal = Convert.ToUInt64(modID);
                    // The game state is checked inside the loop before anything is added, so
                    // outside the Ready state the command returns on the first ID and no mod is
                    // queued.
                    if (GameManager.Instance.GameState != EGameState.Ready)
                    {
                        Debug.LogError("Failed to load mod: GameState not valid: " + GameManager.Instance.GameState);
                        return;
                    }

                    // Each container gets ModManagerServer's UnpackAssetBundle as its on-load
                    // delegate before it is handed to AddWorkshopMod.
                    ModManagerServer.Instance.AddWorkshopMod(new WorkshopModContainer(modIDVal).AddOnLoadDelegate(ModManagerServer.Instance.UnpackAssetBundle));

                    Debug.Log("Added mod: " + splitList[i]);
                }
            }
            catch
            {
                Debug.Log("Invalid format, you must enter loadmod <workshopID>");
            }
        }
        else if (splitList[0] == "version")
        {
            Debug.Log("Protocl version: " + 189);
            Debug.Log("Game version: " + GameManager.Instance.Version);
        }
        else if (splitList[0] == "savepath")
        {
            try
            {
                // raw keeps the path's casing. With no argument raw[1] throws and the usage line
                // is printed instead.
                GameManager.Instance.ServerConfig.SavePath = raw[1];
                Debug.Log("Set savepath to " + raw[1]);
            }
            catch
            {
                Debug.Log("Invalid format, you must enter savepath <absolutePath>");
            }
        }
        else if (splitList[0] == "frameleasebitstreampool")
        {
            try
            {
                // uint.Parse rejects negative sizes and non-numbers, which land in the usage
                // message.
                HNetworkManager.Instance.BitStreamPool.ChangePoolSize(uint.Parse(splitList[1]));
                Debug.Log("Set frameleasebitstreampool to " + raw[1]);
            }
            catch
            {
                Debug.Log("Invalid format, you must enter frameleasebitstreampool <count>");
            }
        }
        else if (splitList[0] == "structuredownloadratelimit")
        {
            try
            {
                // The value is parsed from the lowercased token, which makes no difference for
                // digits.
                GameManager.Instance.ServerConfig.StructureDownloadRateLimit = int.Parse(splitList[1]);
                Debug.Log("Set StructureDownloadRateLimit to " + raw[1]);
            }
            catch
            {
                Debug.Log("Invalid format, you must enter StructureDownloadRateLimit <value_in_bytes_persec>");
            }
        }
        else if (splitList[0] == "testban")
        {
            try
            {
                // Calls the DDOS handler with a fixed endpoint built from constant values,
                // exercising the ban path without a real attacker connection. Exceptions are
                // logged with their full stack trace.
                GameManager.Instance.OnDDOSAttackerDetected(new NetworkEndPoint(new System.Net.IPAddress(45345634), 234));
                Debug.Log("Done");
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        else if (splitList[0] == "greetingmessage")
        {
            try
            {
                // The message is everything after the keyword and one separator, taken from the
                // original command so its spaces and casing survive: "greetingmessage Hello All"
                // stores "Hello All". With no text, Substring throws and the usage line is
                // printed.
                string arg = pCommand.Substring("greetingmessage".Length + 1);
                GameManager.Instance.ServerConfig.GreetingMessage = arg;
                Debug.Log("Set Server Greeting Message to " + arg);
            }
            catch
            {
                Debug.Log("Invalid format, you must enter greetingmessage <value>");
            }
        }
        else if (splitList[0] == "mapenabled")
        {
            try
            {
                // Server-only settings: on a non-headless build these branches log an error and
                // change nothing.
                if (!GameManager.Instance.HeadlessBuild)
                {
                    Debug.LogError("Cannot use command on client!");
                    return;
                }

                // Both "true" and "1" turn the option on; any other token turns it off, and a
                // missing token throws into the usage message.
                bool mapEnabled = splitList[1] == "true" || splitList[1] == "1";
                GameManager.Instance.ServerConfig.MapEnabled = mapEnabled;
                // Every server-config change in this group is followed by InvalidateServerConfig,
                // after the new value has been assigned.
                GameManager.Instance.InvalidateServerConfig();
            }
            catch
            {
                Debug.Log("Invalid format, you must enter mapenabled <value>");
            }
        }
        else if (splitList[0] == "reliablevoicepackets")
        {
            try
            {
                if (!GameManager.Instance.HeadlessBuild)
                {
                    Debug.LogError("Cannot use command on client!");
                    return;
                }

                bool reliable = splitList[1] == "true" || splitList[1] == "1";
                GameManager.Instance.ServerConfig.ReliableVoicePackets = reliable;
                GameManager.Instance.InvalidateServerConfig();
            }
            catch
            {
                Debug.Log("Invalid format, you must enter reliablevoicepackets <value>");
            }
        }
        else if (splitList[0] == "mapurl")
        {
            try
            {
                if (!GameManager.Instance.HeadlessBuild)
                {
                    Debug.LogError("Cannot use command on client!");
                    return;
                }

                // raw is used so that the URL's casing is stored unchanged.
                GameManager.Instance.ServerConfig.MapURL = raw[1];
                GameManager.Instance.InvalidateServerConfig();
                Debug.Log("Set MapURL to " + GameManager.Instance.ServerConfig.MapURL);
            }
            catch
            {
                Debug.Log("Invalid format, you must enter mapurl <url>");
            }
        }
        else if (splitList[0] == "itemqueuedebug")
        {
            try
            {
                // Only turns the two debug flags on; no form of this command turns them off.
                ItemRenderManager.IsDebug = true;
                ItemDisplayDataManager.IsDebug = true;
                Debug.Log("Enabled Item Queue Debug");
            }
            catch
            {
            }
        }
        else if (splitList[0] == "audiodebug")
        {
            try
            {
                // Exceptions from the dump are swallowed without any message.
                AudioManager.Instance.DebugDump();
            }
            catch
            {
            }
        }
        else if (splitList[0] == "timelock")
        {
            try
            {
                // Timelock can only be changed in the Ready state, before hosting starts, which is
                // why the message suggests a startup command.
                if (GameManager.Instance.GameState != EGameState.Ready)
                {
                    Debug.Log("Can't change timelock while server is running, set it as a startup command " + GameManager.Instance.GameState);
                    return;
                }

                // Hours are clamped to 0..24, so "timelock 30 -3" becomes start 24, end 0. Equal
                // hours are rejected because the open and close times would coincide.
                var start = Mathf.Clamp(int.Parse(splitList[1]), 0, 24);
                var end = Mathf.Clamp(int.Parse(splitList[2]), 0, 24);

                if (start == end)
                {
                    Debug.Log("Start can't equal end time");
                    return;
                }

                GameManager.Instance.ServerConfig.TimeLockStartHour = start;
                GameManager.Instance.ServerConfig.TimeLockShutdownHour = end;

                // Next opening time: today at the start hour, pushed to tomorrow if that moment
                // has already passed. The closing time below is computed the same way.
                DateTime todayHourOpen = DateTime.Today + TimeSpan.FromHours(start);
                if (DateTime.Now > todayHourOpen)
                {
                    todayHourOpen += TimeSpan.FromDays(1);
                }

                DateTime todayHourClose = DateTime.Today + TimeSpan.FromHours(end);
                if (DateTime.Now > todayHourClose)
                {
                    todayHourClose += TimeSpan.FromDays(1);
                }

                // The server is open when the next close comes before the next open. With start 8,
                // end 20 and the time now 12:00, the next open is tomorrow 08:00 and the next
                // close is today 20:00, so it is open; at 22:00 both move to tomorrow, the open
                // comes first, and it is closed.
                bool isOpen = todayHourOpen > todayHourClose;
                GameManager.Instance.IsTimelockClosed = !isOpen;

                // The coroutine comes from GameManager but runs on this component, so it lasts
                // only as long as this MonoBehaviour keeps running coroutines.
                StartCoroutine(GameManager.Instance.TimelockCR());
                Debug.Log("Timelock set, server is currently: " + (isOpen ? "Open" : "Closed"));
            }
            catch
            {
                Debug.Log("Invalid format, you must enter timelock <start time:0-24> <shutdown time:0-24>");
            }
        }
        else if (splitList[0] == "structuredecayenabled")
        {
            try
            {
                // Only the exact token "1" enables decay; unlike mapenabled, "true" turns it off.
                ConstructionManager.StructureDecayEnabled = splitList[1] == "1";
                Debug.Log("Set StructureDecayEnabled to " + raw[1]);
            }
            catch
            {
                Debug.Log("Invalid format, you must enter structuredecayenabled <bool>");
            }
        }
        else if (splitList[0] == "bhopfriction")
        {
            // The headless check sits outside the try, so it runs before any argument is read.
            if (!GameManager.Instance.HeadlessBuild)
            {
                Debug.Log("Must be executed on server");
                return;
            }

            try
            {
                GameManager.Instance.ServerConfig.BHopFriction = splitList[1] == "1";
                GameManager.Instance.InvalidateServerConfig();
                Debug.Log("Set bhopfriction to " + raw[1]);
            }
            catch
            {
                Debug.Log("Invalid format, you must enter bhopfriction <bool>");
            }
        }
        else if (splitList[0] == "structuredecayfrequency")
        {
            try
            {
                ConstructionManager.StructureDecayFrequency = float.Parse(splitList[1]);
                // Values below 30 are still accepted; the warning is the only effect of a small
                // value.
                if (ConstructionManager.StructureDecayFrequency < 30f)
                {
                    Debug.LogWarning("Setting a low StructureDecayFrequency may have a performance impact!");
                }
                Debug.Log("Set StructureDecayFrequency to " + raw[1]);
            }
            catch
            {
                Debug.Log("Invalid format, you must enter structuredecaytime <bool>");
            }
        }
        else if (splitList[0] == "structuredecaydamage")
        {
            try
            {
                // One value sets the damage range to that single number, two values set min and
                // max: "structuredecaydamage 5 10" stores (5, 10). Any other argument count leaves
                // the setting unchanged and prints nothing.
                if (splitList.Length == 2)
                {
                    ConstructionManager.StructureDecayDamage = new Vector2(float.Parse(splitList[1]), float.Parse(splitList[1]));
                    Debug.Log("Set StructureDecayDamage to " + raw[1]);
                }
                else if (splitList.Length == 3)
                {
                    ConstructionManager.StructureDecayDamage = new Vector2(float.Parse(splitList[1]), float.Parse(splitList[2]));
                    Debug.Log(string.Format("Set StructureDecayDamage to {0}-{1}", raw[1], raw[2]));
                }
            }
            catch
            {
                Debug.Log("Invalid format, you must enter structuredecaydamage <min> <max>");
            }
        }
        else if (splitList[0] == "structuredecaymodifytime")
        {
            try
            {
                ConstructionManager.StructureDecayModifyTime = float.Parse(splitList[1]);
                Debug.Log("Set StructureDecayModifyTime to " + raw[1]);
            }
            catch
            {
                Debug.Log("Invalid format, you must enter structuredecaytime <bool>");
            }
        }
        else if (splitList[0] == "friendlyfire")
        {
            try
            {
                // With no argument the current value is printed; with one, any nonzero integer
                // enables friendly fire and 0 disables it.
                if (splitList.Length == 1)
                {
                    Debug.Log("friendlyfire = " + GameManager.Instance.ServerConfig.FriendlyFire);
                }
                else
                {
                    GameManager.Instance.ServerConfig.FriendlyFire = int.Parse(splitList[1]) != 0;
                    Debug.Log("Set friendlyfire to " + raw[1]);
                }
            }
            catch
            {
                Debug.Log("Invalid format, you must enter friendlyfire <1/0>");
            }
        }
        else if (splitList[0] == "grantallclienthints")
        {
            try
            {
                // Same query-or-set pattern as friendlyfire: no argument prints the value, a
                // nonzero integer enables it.
                if (splitList.Length == 1)
                {
                    Debug.Log("grantallclienthints = " + GameManager.Instance.ServerConfig.GrantAllClientHints);
                }
                else
                {
                    GameManager.Instance.ServerConfig.GrantAllClientHints = int.Parse(splitList[1]) != 0;
                    Debug.Log("Set grantallclienthints to " + raw[1]);
                }
            }
            catch
            {

                Debug.Log("Invalid format, you must enter friendlyfire <1/0>");
            }
        }
        else if (splitList[0] == "startbaselimit")
        {
            try
            {
                // No argument prints the current limit; otherwise the integer is stored as given,
                // with no clamping.
                if (splitList.Length == 1)
                {
                    Debug.Log("startbaselimit = " + GameManager.Instance.ServerConfig.MaxStarterBaseDeployments);
                }
                else
                {
                    GameManager.Instance.ServerConfig.MaxStarterBaseDeployments = int.Parse(splitList[1]);
                    Debug.Log("Set startbaselimit to " + raw[1]);
                }
            }
            catch
            {
                Debug.Log("Invalid format, you must enter startbaselimit <int>");
            }
        }
        else if (splitList[0] == "startprofiler")
        {
            try
            {
                // The optional file name comes from the lowercased token, so it is stored in lower
                // case; without one the fixed default name is used. Binary logging is enabled
                // together with the profiler.
                string file = splitList.Length > 1 ? splitList[1] : "profiler_data.log";
                Profiler.logFile = file;
                Profiler.enableBinaryLog = true;
                Profiler.enabled = true;
            }
            catch
            {
                Debug.Log("Profiler started.");
            }
        }
        else if (splitList[0] == "stopprofiler")
        {
            try
            {
                // Turns off binary logging and the profiler; the log file setting is left as it
                // was.
                Profiler.enableBinaryLog = false;
                Profiler.enabled = false;
            }
            catch
            {
                Debug.Log("Profiler stopped.");
            }
        }
        else if (splitList[0] == "addadmin")
        {
            try
            {
                // The argument must be a numeric steamid64; it is wrapped in a CSteamID for
                // GameManager.
                var steamId = Convert.ToUInt64(splitList[1]);
                GameManager.Instance.SetAdmin(new CSteamID(steamId));
                Debug.Log("Admin user added: " + splitList[1]);
            }
            catch
            {
                Debug.Log("Invalid format, you must enter steamid64 (use playerid to query)");
            }
        }
        else if (splitList[0] == "addreserved")
        {
            try
            {
                // Same steamid64 parsing as addadmin, but the ID goes to the reserved-slot list.
                var steamId = Convert.ToUInt64(splitList[1]);
                GameManager.Instance.SetReserved(new CSteamID(steamId));
                Debug.Log("Reserved slot user added: " + splitList[1]);
            }
            catch
            {
                Debug.Log("Invalid format, you must enter steamid64 (use playerid to query)");
            }
        }
        else if (splitList[0] == "structurecomplexitylimit")
        {
            try
            {
                // The first argument is cast to EStructureCostType by its integer value and the
                // second is the limit as uint; the usage text lists 0, 1 and 2 as the types.
                ConstructionManager.Instance.SetStructureComplexityLimitServer((EStructureCostType)int.Parse(splitList[1]), uint.Parse(splitList[2]));
            }
            catch
            {
                Debug.Log("Invalid format, you must enter structurecomplexitylimit <type> <value>\nType: \t0 = Structure\n\t1 = Machines\n\t2 = Plants");
            }
        }
        else if (splitList[0] == "attachmentlist")
        {
            try
            {
                Debug.Log(ConstructionAttachmentManager.Instance.DumpIds());
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        else if (splitList[0] == "aggressiveemptyrestart")
        {
            try
            {
                // Only switches the option on; there is no argument and no way to turn it off from
                // here.
                GameManager.Instance.ServerConfig.AggressiveEmptyRestart = true;
                Debug.Log("Enabled Agressive Empty Restart");
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        else if (splitList[0] == "minspikedebugtime")
        {
            // The client check runs before parsing, so a client gets the error even when the
            // argument is valid.
            if (!GameManager.Instance.HeadlessBuild)
            {
                Debug.LogError("Cannot alter minspikedebugtime on client!");
                return;
            }
            try
            {
                float arg = float.Parse(splitList[1]);
                GameManager.Instance.ServerConfig.MinSpikeDebugTime = arg;
                Debug.Log("Set minspikedebugtime to " + arg);
            }
            catch
            {
                Debug.Log("Invalid format, you must enter minspikedebugtime <value>");
            }
        }
        else if (splitList[0] == "sendbuffersize")
        {
            if (!GameManager.Instance.HeadlessBuild)
            {
                Debug.LogError("Cannot alter sendbuffersize on client!");
                return;
            }
            try
            {
                // Parsing as uint rejects a leading minus sign; the echoed value is read back from
                // the uLink config after the assignment.
                int arg = (int)uint.Parse(splitList[1]);
                uLink.Network.config.sendBufferSize = arg;
                Debug.Log("Set sendbuffersize to " + uLink.Network.config.sendBufferSize);
            }
            catch
            {
                Debug.Log("Invalid format, you must enter sendBufferSize <value>");
            }
        }
        else if (splitList[0] == "receivebuffersize")
        {
            // This command is accepted but only reports that it is disabled.
            Debug.Log("receivebuffersize Currently disabled.");
            return;
        }
        else if(splitList[0] == "forceload")
        {
            try
            {
                // Sets a static flag on GameSerializer that the save loader reads; nothing is
                // loaded here.
                GameSerializer.ForceLoad = true;
                Debug.Log("Forcing savegame load. CAUTION - THIS MAY CORRUPT SAVEGAMES. USE AT YOUR OWN RISK.");
            }
            catch
            {
                Debug.Log("Invalid command");
            }
        }
        else if (splitList[0] == "dumplocalization")
        {
            try
            {
                HurtLocalizationManager.DumpLocalization();
            }
            catch
            {
                Debug.Log("Invalid command");
            }
        }
        else if (splitList[0] == "networktimeoutdelay")
        {
            try
            {
                // Same uint-then-int parsing as sendbuffersize, written into uLink's timeout
                // setting and echoed back from the config.
                var delay = (int)uint.Parse(splitList[1]);
                uLink.Network.config.timeoutDelay = delay;
                Debug.Log("Set timeout delay to " + uLink.Network.config.timeoutDelay);
            }
            catch
            {
                Debug.Log("Invalid format, you must enter networktimeoutdelay <value>");
            }
        }
        else if (splitList[0] == "afkkicktime")
        {
            try
            {
                // The value is stored unclamped; the usage text gives its unit as seconds.
                float kickTime = float.Parse(splitList[1]);
                GameManager.Instance.ServerConfig.AfkKickTime = kickTime;
                Debug.Log("Set AFK kick time to " + kickTime);
            }
            catch
            {
                Debug.Log("Invalid format, you must enter afkkicktime <seconds>");
            }
        }
        else if (splitList[0] == "checkid")
        {
            // Builds two separate identifiers with the same PrefabKey and logs whether a
            // dictionary keyed by one finds the other, which prints True only if
            // ConstructionAttachmentIdentifier compares by value.
            var id = new ConstructionAttachmentIdentifier() { PrefabKey = "C4Test" };
            var otherId = new ConstructionAttachmentIdentifier() { PrefabKey = "C4Test" };

            var test = new Dictionary<ConstructionAttachmentIdentifier, bool>() { { id, true } }; 

            Debug.Log(test.ContainsKey(otherId));
        }
        else if (splitList[0] == "monitorloadbalancer")
        {
            try
            {
                // Only "1" turns monitoring on; any other token turns it off.
                LoadBalancer.Instance.MonitorPerformance = splitList[1] == "1";
            }
            catch
            {
                Debug.Log("Invalid format, you must enter monitorloadbalancer <1/0>");
            }
        }
        else if (splitList[0] == "bindip")
        {
            try
            {
                // The IP string comes from the lowercased token and is stored without validation.
                GameManager.Instance.ServerConfig.BoundIP = splitList[1];
                Debug.Log("Set bound IP to " + splitList[1]);
            }
            catch
            {
                Debug.Log("Invalid format, expected bindip <ip>");
            }
        }
        else if (splitList[0] == "dumploadbalancer")
        {
            try
            {
                Debug.Log(LoadBalancer.Instance.Dump());
            }
            catch
            {
                Debug.Log("Invalid format, expected bindip <ip>");
            }
        }
        else if (splitList[0] == "jumpqueue")
        {
            // Requires uLink to be running as a server, not only a headless build.
            if (!uLink.Network.isServer)
            {
                Debug.Log("Must be executed on server");
                return;
            }

            try
            {
                var steamId = Convert.ToUInt64(splitList[1]);
                // JumpQueue reports whether the player was found in the connection queue.
                if (!GameManager.Instance.JumpQueue(new CSteamID(steamId)))
                {
                    Debug.Log("Player not in queue");
                }
                else
                {
                    Debug.Log("Player jumped");
                }
            }
            catch
            {
                Debug.Log("Invalid format, you must enter steamid64 (use playerid to query)");
            }
        }
        else if (splitList[0] == "ban")
        {
            try
            {
                var steamId = Convert.ToUInt64(splitList[1]);
                // Admins cannot be banned through the console; the check runs before the ban is
                // recorded.
                if (GameManager.Instance.IsAdmin(new CSteamID(steamId)))
                {
                    Debug.Log("Can't ban an admin");
                    return;
                }

                // Order: the ban is recorded first, then the player is kicked by the decimal form
                // of their steamid64, then a generic notice is broadcast to chat in red.
                BanManager.Instance.AddBan(steamId);
                GameManager.Instance.KickPlayer(steamId.ToString(), "Banned from server");
                ChatManagerServer.Instance.SendChatMessage(new ServerChatMessage("Player Banned", Color.red, true));
                Debug.Log("User banned " + steamId);
            }
            catch
            {
                Debug.Log("Invalid format, you must enter steamid64 (use playerid to query)");
            }
        }
        else if (splitList[0] == "unban")
        {
            try
            {
                var steamId = Convert.ToUInt64(splitList[1]);
                // RemoveBan's result tells whether the ID was on the ban list.
                if (BanManager.Instance.RemoveBan(steamId))
                {
                    Debug.Log("User unbanned");
                }
                else
                {
                    Debug.Log("User not found");
                }
            }
            catch
            {
                Debug.Log("Invalid format, you must enter steamid64 (use playerid to query)");
            }
        }
        else if (splitList[0] == "stakedeauthtime")
        {
            try
            {
                // The value goes straight into a static field with no range check.
                OwnershipStakeServer.StakeDeauthTime = float.Parse(splitList[1]);
            }
            catch
            {
                Debug.Log("Invalid format, you must enter: stakedeauthtime <seconds>");
            }
        }
        else if (splitList[0] == "autosaveenabled")
        {
            try
            {
                // Only "1" enables autosave; any other token disables it.
                GameManager.Instance.ServerConfig.AutosaveEnabled = splitList[1] == "1";
            }
            catch
            {
                Debug.Log("Invalid format, you must enter: stakedeauthtime <seconds>");
            }
        }
        else if (splitList[0] == "vehicledecaytime")
        {
            try
            {
                // Stored into a static on VehicleStatManager with no range check.
                VehicleStatManager.UnclaimedDestroyTime = float.Parse(splitList[1]);
            }
            catch
            {
                Debug.Log("Invalid format, you must enter: vehicledecaytime <seconds>");
            }
        }
        else if (splitList[0] == "testhost")
        {
            // Silently does nothing on non-headless builds; otherwise hosts on the fixed default
            // port with a fixed map name and no save name.
            if (!GameManager.Instance.HeadlessBuild)
            {
                return;
            }

            GameManager.Instance.Host(12871, null, "zonetest");
        }
        else if (splitList[0] == "verifyshaders")
        {
            // Prints every asset name in the shader bundle, then checks that three shaders can be
            // found by name, logging an error for each one Shader.Find returns null for.
            var assets = GameManager.Instance.ShaderBundle.GetAllAssetNames();
            foreach (var a in assets)
            {
                Debug.Log(a);
            }

            var shader = Shader.Find("Hidden/Nature/Tree Creator Bark Optimized");
            if(shader == null)
            {
                Debug.LogError("Hidden/Nature/Tree Creator Bark Optimized null");
            }

            shader = Shader.Find("Hidden/Nature/Tree Creator Leaves Optimized");
            if (shader == null)
            {
                Debug.LogError("Hidden/Nature/Tree Creator Leaves Optimized");
            }

            shader = Shader.Find("Nature/CustomLeavesLow");
            if (shader == null)
            {
                Debug.LogError("Nature/CustomLeavesLow");
            }
        }
        else if (splitList[0] == "dumpallowunconnected")
        {
            Debug.Log(uLink.Network.config.allowInternalUnconnectedMessages);
        }
        else if (splitList[0] == "setallowunconnected")
        {
            // Only "1" allows unconnected messages; a missing argument is not caught here and ends
            // up in the caller's catch.
            uLink.Network.config.allowInternalUnconnectedMessages = (splitList[1] == "1");
            Debug.LogFormat("Set allow unconnected to {0}", (splitList[1] == "1"));
        }
        else if (splitList[0] == "networkloglevel")
        {
            if (!GameManager.Instance.HeadlessBuild)
            {
                Debug.LogError("Network log level can only be changed on server!");
                return;
            }

            try
            {
                // The lowercased token is uppercased again to match the cases. A token matching
                // none of the four levels falls out of the switch with no change and no message.
                switch (splitList[1].ToUpper())
                {
                    case "OFF":
                        uLink.NetworkLog.minLevel = uLink.NetworkLogLevel.Off;
                        Debug.Log("Network log level set to: OFF");
                        break;
                    case "ERROR":
                        uLink.NetworkLog.minLevel = uLink.NetworkLogLevel.Error;
                        Debug.Log("Network log level set to: ERROR");
                        break;
                    case "WARNING":
                        uLink.NetworkLog.minLevel = uLink.NetworkLogLevel.Warning;
                        Debug.Log("Network log level set to: WARNING");
                        break;
                    case "DEBUG":
                        uLink.NetworkLog.minLevel = uLink.NetworkLogLevel.Debug;
                        Debug.Log("Network log level set to: DEBUG");
                        break;
                }
            }
            catch
            {
                Debug.LogError("Error! Expected: networkloglevel <off/error/warning/debug>");
            }
        }
        else if (splitList[0] == "setlastwipe")
        {
            try
            {
                if (!GameManager.Instance.HeadlessBuild)
                {
                    Debug.LogError("setlastwipe can only be changed on server!");
                    return;
                }
                // Arguments are in the order hour, day, month, year. Impossible combinations, such
                // as month 13 or day 31 in a 30-day month, make the DateTime constructor throw and
                // print the usage line.
                var hour = int.Parse(splitList[1]);
                var day = int.Parse(splitList[2]);
                var month = int.Parse(splitList[3]);
                var year = int.Parse(splitList[4]);

                var sinceWipe = new System.DateTime(year, month, day, hour, 0, 0, DateTimeKind.Utc);
                // The UTC time is stored as the current save's creation timestamp through the
                // ToUtcInt conversion.
                GameSerializer.Instance.CurrentSaveCreationTimestamp = sinceWipe.ToUtcInt();

                Debug.Log("Set savegame last wipe time to " + StringUtils.ToStringAdvanced(sinceWipe) + " will become permanent on next save to disk");
                GameManager.Instance.InvalidateServerConfig();
            }
            catch (Exception)
            {
                Debug.LogError("Expected in UTC: setlastwipe <hour 0-24> <day 0-31> <month 0-12> <year 0-3000>");
            }
        }
        else if (splitList[0] == "wipeinterval")
        {
            try
            {
                // Stored as an integer; the usage text describes it in seconds.
                GameManager.Instance.ServerConfig.WipeInterval = int.Parse(splitList[1]);
                Debug.Log("Set WipeInterval to " + splitList[1]);
                GameManager.Instance.InvalidateServerConfig();
            }
            catch (Exception)
            {
                Debug.LogError("Error! Expected: wipeinterval <seconds>");
            }
        }
        else if (splitList[0] == "autowipe")
        {
            try
            {
                // Only "1" enables automatic wipes.
                GameManager.Instance.ServerConfig.AutoWipe = splitList[1] == "1";
                Debug.Log("Set AutoWipe to " + splitList[1]);
            }
            catch (Exception)
            {
                Debug.LogError("Error! Expected: autowipe <value>");
            }
        }
        else if (splitList[0] == "crpcl")
        {
            try
            {
                // Only "1" enables client RPC logging.
                GameManager.Instance.ServerConfig.ClientRPCLog = splitList[1] == "1";
                Debug.Log("Set crpcl to " + splitList[1]);
            }
            catch (Exception)
            {
                Debug.LogError("Error! Expected: crpcl <value>");
            }
        }
        else if (splitList[0] == "privatekey")
        {
            try
            {
                // raw keeps the key's casing, and the value is not echoed to the log.
                GameManager.Instance.PrivateServerKey = raw[1];
                Debug.Log("Set privatekey");
            }
            catch (Exception)
            {
                Debug.LogError("Error! Expected: privatekey <value>");
            }
        }
        else if (splitList[0] == "posturl")
        {
            try
            {
                // raw keeps the URL's casing; the override is echoed back.
                SlackPoster.Instance.OverridePostURL = raw[1];
                Debug.Log("Set posturl to " + raw[1]);
            }
            catch (Exception)
            {
                Debug.LogError("Error! Expected: posturl <value>");
            }
        }
        else if (splitList[0] == "serveraccounttoken")
        {
            try
            {
                // The token keeps its casing through raw and, like privatekey, is not echoed.
                GameManager.Instance.ServerConfig.ServerAccountToken = raw[1];
                Debug.Log("Set serveraccounttoken");
            }
            catch (Exception)
            {
                Debug.LogError("Error! Expected: serveraccounttoken <value>");
            }
        }
        else if (splitList[0] == "testslack")
        {
            // Only works while hosting and posts just the first argument, lowercased; other states
            // do nothing.
            if (GameManager.Instance.GameState == EGameState.Hosting)
            {
                SlackPoster.Instance.Post(splitList[1]);
            }
        }
        else if (splitList[0] == "adminmessage")
        {
            // While hosting, everything after the keyword is broadcast in its original casing as a
            // red chat message. This branch has no try, so a missing message throws to the
            // caller's catch.
            if (GameManager.Instance.GameState == EGameState.Hosting)
            {
                ChatManagerServer.Instance.SendChatMessage(
                    new ServerChatMessage(
                        pCommand.Substring("adminmessage".Length + 1),
                        Color.red,
                        true));
            }
        }
        else if (splitList[0] == "find")
        {
            // Logs every MeshFilter whose sharedMesh is null, passing the GameObject as log
            // context so the entry can be traced to the object.
            var renderers = FindObjectsOfType<MeshFilter>();
            foreach (var r in renderers)
            {
                if (r.sharedMesh == null)
                {
                    Debug.Log("Found missing mesh ", r.gameObject);
                }
            }
        }
        else if (splitList[0] == "countframes")
        {
            // Only sets the flag on DumpFPS; the counting itself happens there.
            DumpFPS.Instance.CountFrames = true;
        }
        else if (splitList[0] == "host")
        {
            // Hosting from the console is limited to headless builds; on other builds the command
            // returns silently.
            if (!GameManager.Instance.HeadlessBuild)
            {
                return;
            }

            try
            {
                // The port is required; the third token is the map and the fourth the save name,
                // passed to Host in swapped order. "host 5000 mymap mysave" calls Host(5000,
                // "mysave", "mymap"), and "host 5000" uses the default map with no save.
                int port = int.Parse(splitList[1]);

                if (splitList.Length > 3)
                {
                    GameManager.Instance.Host(port, splitList[3], splitList[2]);
                }
                else if (splitList.Length > 2)
                {
                    GameManager.Instance.Host(port, null, splitList[2]);
                }
                else if (splitList.Length == 2)
                {
                    GameManager.Instance.Host(port, null, "nullius");
                }
                else
                {
                    Debug.Log("Invalid format. Expected: host <port> <map> <loadgame>");
                }
            }
            catch
            {
                Debug.Log("Invalid format. Expected: host <port> <map> <loadgame>");
            }
        }
        else if (splitList[0] == "stockvehicles")
        {
            // Server only: for every vehicle inventory, fills each empty slot whose first
            // restriction is an engine, gearbox, wheel or rotor type, or Gasoline or Avgas, with a
            // full stack of the first item generator matching that slot type.
            if (uLink.Network.isServer)
            {
                var statmanglers = FindObjectsOfType<VehicleStatManager>();
                var igs = GlobalItemManager.Instance.GetGenerators();

                foreach (var sm in statmanglers)
                {
                    var inv = sm.GetComponent<Inventory>();
                    foreach (var ssc in inv.StorageConfig.Slots)
                    {
                        if (ssc.SlotRestrictions.Count == 0)
                        {
                            continue;
                        }

                        // Only the first restriction of each slot is considered, and its enum name
                        // is lowercased so substring checks like "wheel" catch every variant.
                        var firstRestriction = ssc.SlotRestrictions.First();
                        var firstRestriction_lower = firstRestriction.ToString().ToLower();

                        if (inv.GetSlot(ssc.SlotNumber) != null)
                        {
                            continue;
                        }

                        if (firstRestriction_lower.Contains("engine") || firstRestriction_lower.Contains("gearbox") || firstRestriction_lower.Contains("wheel") ||
                            firstRestriction == ESlotType.Gasoline || firstRestriction_lower.Contains("rotor") || firstRestriction == ESlotType.Avgas)
                        {
                            var ge = igs.Values.FirstOrDefault(x => x.DataProvider.IsSlotType(firstRestriction));
                            if (ge != null)
                            {
                                var item = GlobalItemManager.Instance.CreateItem(ge, ge.DataProvider.MaxStackSize);
                                inv.GiveItemServer(item, ssc.SlotNumber, ssc.SlotNumber);
                            }
                        }
                    }
                    // Each inventory is invalidated once, after all of its slots have been filled.
                    inv.Invalidate();
                }
            }
        }
        else if (splitList[0] == "stockbots")
        {
            // Server only: equips every load-test bot by filling empty restricted slots with
            // random matching items, then gives it a weapon in slot 0 if that slot is still empty.
            if (uLink.Network.isServer)
            {
                var players = FindObjectsOfType<NetworkEntityManagerPlayerServerLoadTester>();
                var igs = GlobalItemManager.Instance.GetGenerators();
                try
                {
                    foreach (var pl in players)
                    {
                        var inv = pl.GetComponent<Inventory>();

                        foreach (var ssc in inv.StorageConfig.Slots)
                        {
                            if (ssc.SlotRestrictions.Count == 0)
                            {
                                continue;
                            }

                            var firstRestriction = ssc.SlotRestrictions.First();

                            if (firstRestriction == ESlotType.Blueprint)
                            {
                                continue;
                            }

                            // Head slots are filled only 35% of the time: the slot is skipped
                            // whenever the random value exceeds 0.35.
                            if (firstRestriction == ESlotType.HeadSlot && UnityEngine.Random.value > 0.35f)
                            {
                                continue;
                            }

                            if (inv.GetSlot(ssc.SlotNumber) != null)
                            {
                                continue;
                            }

                            // Candidates are the generators matching the slot type whose name key
                            // contains neither "dev" nor "test", compared in lower case.
                            var matching = igs.Values
                                .Where(x => x.DataProvider.IsSlotType(firstRestriction) && !x.GetNameKey().ToLower().Contains("dev") && !x.GetNameKey().ToLower().Contains("test"))
                                .ToList();

                            if (matching.Count == 0)
                            {
                                continue;
                            }

                            var ge = matching.Random();
                            if (ge != null)
                            {
                                var item = GlobalItemManager.Instance.CreateItem(ge, ge.DataProvider.MaxStackSize);
                                inv.GiveItemServer(item, ssc.SlotNumber, ssc.SlotNumber);

                                var comp_custom = item.GetComponent<ItemComponentCustomColors>();
                                if (comp_custom != null)
                                {
                                    comp_custom.RandomizeColors(item);
                                }
                            }
                        }
                        
                        // An empty slot 0 gets a random equippable item 75% of the time (random
                        // value above 0.25); otherwise the loot tree whose name contains "AR15
                        // Stocked" is rolled and every rolled item is placed in slot 0.
                        if (inv.GetSlot(0) == null)
                        {
                            if (UnityEngine.Random.value > 0.25f)
                            {
                                var matching = igs.Values.Where(x => x.GetComponent<ItemComponentEquipProvider>() != null).ToList();

                                var ge = matching.Random();
                                if (ge != null)
                                {
                                    var item = GlobalItemManager.Instance.CreateItem(ge, ge.DataProvider.MaxStackSize);
                                    inv.GiveItemServer(item, 0, 0);

                                    var comp_custom = item.GetComponent<ItemComponentCustomColors>();
                                    if (comp_custom != null)
                                    {
                                        comp_custom.RandomizeColors(item);
                                    }
                                }
                            }
                            else
                            {
                                var lts = RuntimeHurtDB.Instance.GetOrderedAssetsAssignableToType<LootTree>();
                                var tempConfig = lts.FirstOrDefault(x => x.name.Contains("AR15 Stocked"));
                                var items_wep = LootCalculator.Instance.RollConfig(tempConfig, new SpawnEventSourceData(0, ERarity.Common, Vector3.zero), false);
                                foreach (var wep in items_wep)
                                {
                                    inv.GiveItemServer(wep, 0, 0);

                                    var comp_custom = wep.GetComponent<ItemComponentCustomColors>();
                                    if (comp_custom != null)
                                    {
                                        comp_custom.RandomizeColors(wep);
                                    }
                                }
                            }
                        }

                        inv.Invalidate();
                    }
                }
                catch (Exception e)
                {
                    // One try covers the whole loop, so an exception on any bot is logged and the
                    // remaining bots are left unstocked.
                    Debug.LogException(e);
                }
                
            }
        }
        else if (splitList[0] == "daylength")
        {
            if (uLink.Network.isServer)
            {
                // Not wrapped in try: a bad number throws to the caller's catch. Clients only get
                // the error message.
                TimeManager.Instance.DayLength = int.Parse(splitList[1]);
            }
            else
            {
                Debug.LogError("SetTime must be executed on the server!");
            }
        }
        else if (splitList[0] == "nightlength")
        {
            if (uLink.Network.isServer)
            {
                TimeManager.Instance.NightLength = int.Parse(splitList[1]);
            }
            else
            {
                Debug.LogError("SetTime must be executed on the server!");
            }
        }
        else if (splitList[0] == "freezetime")
        {
            if (uLink.Network.isServer)
            {
                // Freezes the clock: 86400 is the number of seconds in a day, and the current day
                // fraction times that becomes the initial offset, so 0.5 gives 43200. Both day and
                // night lengths are then set so large that time barely advances.
                var tot = 86400;
                var circ = TimeManager.Instance.GetCurrentGameTime();
                var percent = circ.DayPercentage;

                TimeManager.Instance.DayLength = 9.999999E6f;
                TimeManager.Instance.NightLength = 9.999999E6f;
                TimeManager.Instance.InitialTimeOffset = percent * tot;
            }
            else
            {
                Debug.LogError("SetTime must be executed on the server!");
            }
        }
        else if (splitList[0] == "setbiome")
        {
        }
        else if (splitList[0] == "settime")
        {
            if (splitList.Length == 0)
            {
                return;
            }

            if (!uLink.Network.isServer)
            {
                Debug.LogError("SetTime must be executed on the server!");
                return;
            }

            try
            {
                // The argument is a fraction of the day, so 0.5 is halfway through; the log then
                // reports the resulting game time.
                float arg = float.Parse(splitList[1]);

                TimeManager.Instance.SetTime(arg);
                Debug.Log(string.Format("Set time to {0}", TimeManager.Instance.GetCurrentGameTime()));
            }
                catch
            {
                Debug.Log("format settime <percentage through the day(0.5)>");
            }
        }
        else if (splitList[0] == "cycletownevent")
        {
            if (!uLink.Network.isServer)
            {
                Debug.LogError("cycletownevent must be executed on the server!");
                return;
            }

            try
            {
                // Exceptions from the event director are swallowed and "Cycled" is not printed.
                TownEventDirector.Instance.CycleEvent();
                Debug.Log("Cycled");
            }
            catch
            {
            }
        }
        else if (splitList[0] == "autobackupinterval")
        {
            // Query-or-set pattern shared by the settings below: with no argument the current
            // value is printed and the command returns; otherwise the parsed value is stored.
            if (splitList.Length == 1)
            {
                Debug.Log("autobackupinterval = " + GameManager.Instance.ServerConfig.AutoBackupInterval);
                return;
            }

            try
            {
                float arg = float.Parse(splitList[1]);

                GameManager.Instance.ServerConfig.AutoBackupInterval = arg;
            }
            catch
            {
                Debug.Log("format: autobackupinterval <seconds>");
            }
        }
        else if (splitList[0] == "maxping")
        {
            if (splitList.Length == 1)
            {
                Debug.Log("maxping = " + GameManager.Instance.ServerConfig.MaxPing);
                return;
            }

            try
            {
                int arg = int.Parse(splitList[1]);

                GameManager.Instance.ServerConfig.MaxPing = arg;
            }
            catch
            {
                Debug.Log("format: maxping <pingms>");
            }
        }
        else if (splitList[0] == "spawnercellupdatesperframe")
        {
            if (splitList.Length == 1)
            {
                Debug.Log("spawnercellupdatesperframe = " + GameManager.Instance.ServerConfig.SpawnerCellUpdatesPerFrame);
                return;
            }

            try
            {
                int arg = int.Parse(splitList[1]);
                GameManager.Instance.ServerConfig.SpawnerCellUpdatesPerFrame = arg;
            }
            catch
            {
                Debug.Log("format: spawnercellupdatesperframe <count>");
            }
        }
        else if (splitList[0] == "combatlogtimeout")
        {
            if (splitList.Length == 1)
            {
                Debug.Log("combatlogtimeout = " + GameManager.Instance.ServerConfig.CombatLogTimeout);
                return;
            }

            try
            {
                float arg = float.Parse(splitList[1]);
                // Clamped to 1..1000, so "combatlogtimeout 5000" stores 1000 and 0 stores 1.
                GameManager.Instance.ServerConfig.CombatLogTimeout = Mathf.Clamp(arg, 1f, 1000f);
            }
            catch
            {
                Debug.Log("format: combatlogtimeout <seconds>");
            }
        }
        else if (splitList[0] == "warmshaders")
        {
            // Runs Unity's shader warm-up on every loaded shader right away.
            Shader.WarmupAllShaders();
        }
        else if (splitList[0] == "chatspambudget")
        {
            try
            {
                // Stored unclamped; the echo repeats the lowercased token.
                GameManager.Instance.ServerConfig.ChatSpamBudget = float.Parse(splitList[1]);
                Debug.Log(string.Format("Set chatspambudget to {0}", splitList[1]));
            }
            catch (Exception)
            {
                Debug.LogError("Error! Expected: chatspambudget <value>");
            }
        }
        else if (splitList[0] == "chatconnectionmessagesenabled")
        {
            try
            {
                // Only "1" enables connection messages.
                GameManager.Instance.ServerConfig.ChatConnectionMessagesEnabled = splitList[1] == "1";
            }
            catch (Exception)
            {
                Debug.LogError("Error! Expected: chatconnectionmessagesenabled <value>");
            }
        }
        else if (splitList[0] == "chatdeathmessagesenabled")
        {
            try
            {
                // Only "1" enables death messages.
                GameManager.Instance.ServerConfig.ChatDeathMessagesEnabled = splitList[1] == "1";
            }
            catch (Exception)
            {
                Debug.LogError("Error! Expected: chatdeathmessagesenabled <value>");
            }
        }
        else if (splitList[0] == "itempingenabled")
        {
            try
            {
                // Server-only like the other visible settings; the change is followed by
                // InvalidateServerConfig.
                if (!GameManager.Instance.HeadlessBuild)
                {
                    Debug.LogError("itempingenabled must be set on server");
                    return;
                }

                GameManager.Instance.ServerConfig.ItemPingEnabled = splitList[1] == "1";
                GameManager.Instance.InvalidateServerConfig();
            }
            catch (Exception)
            {
                Debug.LogError("Error! Expected: itempingenabled <value>");
            }
        }
        else if (splitList[0] == "mute")
        {
            try
            {
                if (!uLink.Network.isServer)
                {
                    Debug.LogError("Must be executed on the server!");
                    return;
                }
                // Takes a steamid64 and a duration in seconds, both parsed before the chat manager
                // is called.
                ChatManagerServer.Instance.Mute(ulong.Parse(splitList[1]), float.Parse(splitList[2]));
            }
            catch (Exception)
            {
                Debug.LogError("Error! Expected: mute <steamID64> <seconds>");
            }
        }
        else if (splitList[0] == "unmute")
        {
            try
            {
                if (!uLink.Network.isServer)
                {
                    Debug.LogError("Must be executed on the server!");
                    return;
                }
                // Only the steamid64 is read; the usage text on failure is shared with mute.
                ChatManagerServer.Instance.Unmute(ulong.Parse(splitList[1]));
            }
            catch (Exception)
            {
                Debug.LogError("Error! Expected: mute <steamID64> <seconds>");
            }
        }
        else if (splitList[0] == "dumpview")
        {
            try
            {
                int viewId = int.Parse(splitList[1]);
                // After the usage line the exception is rethrown, so the caller's catch logs it as
                // well.
                HNetworkManager.Instance.Logger.DumpView(viewId);
            }
            catch (Exception)
            {
                Debug.Log("Format: dumpview <viewsubid>");
                throw;
            }
        }
        else if (splitList[0] == "dumpentids")
        {
            try
            {
                // Also rethrows after printing, so failures reach the caller's catch.
                NetworkObjectPool.Instance.DumpData();
            }
            catch (Exception)
            {
                Debug.Log("Format: dumpview <viewsubid>");
                throw;
            }
        }
        else if (splitList[0] == "g" && splitList[1] == "all")
        {
            try
            {
                // Optional quality and rarity default to 0. Every generator that has a proxy in
                // RuntimeHurtDB is given as one full stack.
                int quality = splitList.Length > 2 ? int.Parse(splitList[2]) : 0;
                int rarity = splitList.Length > 3 ? int.Parse(splitList[3]) : 0;

                var generators = GlobalItemManager.Instance.ItemGenerators;

                foreach (var v in generators)
                {
                    if (RuntimeHurtDB.Instance.HasProxy(v.Value))
                    {
                        GlobalItemManager.Instance.GiveItemClient(v.Value, v.Value.DataProvider.MaxStackSize, (ushort)quality, rarity);
                    }
                }
            }
            catch (Exception)
            {
                Debug.Log("Invalid format. Expceted: give all <difficulty> <rarity>");
            }
        }
        else if (splitList[0] == "g")
        {
            // Client only, and only while connected and playing.
            if (GameManager.Instance.GameState != EGameState.ClientPlaying)
            {
                Debug.Log("Must be client connected to a server.");
                return;
            }

            try
            {
                var gens = GlobalItemManager.Instance.ItemGenerators;
                int id;
                // The count is required; quality and rarity are optional and default to 0.
                int count = int.Parse(splitList[2]);
                int quality = splitList.Length > 3 ? int.Parse(splitList[3]) : 0;
                int rarity = splitList.Length > 4 ? int.Parse(splitList[4]) : 0;
                // A numeric first argument indexes ItemGenerators directly. Otherwise every
                // generator whose lowercased name key contains the text is given, so "g wood 10"
                // gives 10 of each item with "wood" in its name.
                if (!int.TryParse(splitList[1], out id))
                {
                    var theItem = GlobalItemManager.Instance.GetGenerators()
                        .Where(x => x.Value.DataProvider.NameKey.ToLower().Contains(splitList[1]) && x.Value != null)
                        .ToList();

                    foreach (var item in theItem)
                    {
                        GlobalItemManager.Instance.GiveItemClient(item.Value, count, (ushort)quality, rarity);
                    }
                    
                    if (theItem.Count == 0)
                    {
                        Debug.Log("No items found under the name " + splitList[1]);
                    }
                }
                else
                {
                    GlobalItemManager.Instance.GiveItemClient(gens[id], count, (ushort)quality, rarity);
                }
            }
            catch (Exception e)
            {
                Debug.Log("Invalid format. Expceted: give <itemid / itemname> <count>");
                Debug.Log(e.Message);
            }
        }
        else if (splitList[0] == "groll")
        {
            if (GameManager.Instance.GameState != EGameState.ClientPlaying)
            {
                Debug.Log("Must be client connected to a server.");
                return;
            }

            try
            {
                var configs = RuntimeHurtDB.Instance.GetOrderedAssetsAssignableToType<LootTree>();

                int id;
                LootTree theItem;

                // A number is used as an index into the ordered loot trees when it is in range.
                // Otherwise the trees are searched by exact name.
                if (int.TryParse(splitList[1], out id) && id < configs.Count)
                {
                    theItem = configs[id];
                }
                else
                {
                    theItem = configs.FirstOrDefault(x => x.name.ToLower() == splitList[1].ToLower());
                }

                if (theItem == null)
                {
                    Debug.Log("No config found");
                    return;
                }
                // Quality is parsed as ushort, so negative or too-large values throw into the
                // catch before the int is cast back for the call.
                int quality = splitList.Length > 2 ? ushort.Parse(splitList[2]) : 0;
                int rarity = splitList.Length > 3 ? int.Parse(splitList[3]) : 0;

                // The loot tree is sent by its position in the ordered list, the same index that
                // loottreelist prints.
                GlobalItemManager.Instance.GiveLootRollClient(
                    configs.IndexOf(theItem), (ushort)quality, rarity);
            }
            catch (Exception e)
            {
                Debug.Log("Invalid format. Expceted: give <itemid / itemname> <count>");
                Debug.Log(e.Message);
            }
        }
        else if (splitList[0] == "loottreelist" || splitList[0] == "rolllist")
        {
            try
            {
                // Lists every loot tree with its index in the ordered list; an optional argument
                // keeps only names containing it, compared in lower case.
                var configs = RuntimeHurtDB.Instance.GetOrderedAssetsAssignableToType<LootTree>();
                var listString = "LootTree list:";
                for (int i = 0; i < configs.Count; i++)
                {
                    var name = configs[i].name;
                    if (splitList.Length > 1 && !name.ToLower().Contains(splitList[1].ToLower()))
                    {
                        continue;
                    }
                    // Format arguments are swapped so the index comes first, producing lines like
                    // "3: TreeName".
                    listString += string.Format("\n{1}: {0}", name, i);
                }

                Debug.Log(listString);
            }
            catch (Exception e)
            {
                Debug.LogError(string.Format("something went wrong listing loot trees\n{0}", e));
            }
        }
        else if (splitList[0] == "unloadassets")
        {
            // Unloads unreferenced Unity assets, then reports the managed heap size without
            // forcing a collection. Bytes are integer-divided twice by 1024, so 157286400 bytes
            // prints as 150mb.
            Resources.UnloadUnusedAssets();

            long mem = System.GC.GetTotalMemory(false);
            Debug.Log("Unloaded assets, current Mono memory allocated: " + (mem / 1024 / 1024) + "mb");
        }
        else if (splitList[0] == "queryport")
        {
            if (splitList.Length == 1)
            {
                Debug.Log("queryport = " + GameManager.Instance.ServerConfig.MasterServerPort);
                return;
            }

            try
            {
                int port = int.Parse(splitList[1]);
                GameManager.Instance.ServerConfig.MasterServerPort = port;
            }
            catch
            {
                Debug.Log("format: queryport <port>");
            }
        }
        else if (splitList[0] == "deferredspawnframebudget")
        {
            if (splitList.Length == 1)
            {
                Debug.Log("deferredspawnframebudget = " + GameManager.Instance.ServerConfig.DeferredSpawnFrameBudget);
                return;
            }

            try
            {
                int arg = int.Parse(splitList[1]);
                // Clamped to 1..100, so 0 stores 1 and 250 stores 100.
                GameManager.Instance.ServerConfig.DeferredSpawnFrameBudget = Mathf.Clamp(arg, 1, 100);
            }
            catch
            {
                Debug.Log("format: deferredspawnframebudget <budget>");
            }
        }
        else if (splitList[0] == "loadbalancerframebudget")
        {
            if (splitList.Length == 1)
            {
                Debug.Log("loadbalancerframebudget = " + GameManager.Instance.ServerConfig.FrameBudget);
                return;
            }

            try
            {
                int arg = int.Parse(splitList[1]);
                // Clamped to 50..500, so 10 stores 50 and 1000 stores 500.
                GameManager.Instance.ServerConfig.FrameBudget = Mathf.Clamp(arg, 50, 500);
            }
            catch
            {
                Debug.Log("format: loadbalancerframebudget <budget>");
            }
        }
        else if (splitList[0] == "itemlist")
        {
            // Client only: prints "GeneratorId : name" for every item generator, optionally
            // filtered by a lowercased substring of the name key, and copies the same text to the
            // clipboard.
            if (GameManager.Instance.GameState != EGameState.ClientPlaying)
            {
                Debug.Log("Must be client connected to a server.");
                return;
            }

            var generators = GlobalItemManager.Instance.GetGenerators();
            var items = generators.Values.ToList();

            if (splitList.Length > 1)
            {
                items = items.Where(x => x.DataProvider.NameKey.ToLower().Contains(splitList[1])).ToList();
            }

            StringBuilder generatorList = new StringBuilder();
            foreach (var item in items)
            {
                generatorList.AppendLine(string.Format("{0} : {1}", item.GeneratorId, item.DataProvider.NameKey.CleanUp()));
            }
            Debug.Log(generatorList.ToString());

            // A throwaway IMGUI TextEditor is filled, fully selected and copied; this is how the
            // text reaches the system clipboard.
            var te = new TextEditor
            {
                text = generatorList.ToString()
            };
            te.SelectAll();
            te.Copy();
        }
        else if (splitList[0] == "maxplayers")
        {
            try
            {
                int newMax = int.Parse(splitList[1]);
                // While hosting, the limit can be lowered or kept but not raised above uLink's
                // current maxConnections. In all cases it is capped at 160, so 200 stores 160.
                if (GameManager.Instance.GameState == EGameState.Hosting && uLink.Network.maxConnections < newMax)
                {
                    Debug.Log("Can't increase max players while a server is running");
                    return;
                }
                GameManager.Instance.ServerConfig.MaxPlayers = Math.Min(160, newMax);
            }
            catch (Exception)
            {
                Debug.Log("Inavlid format");
                throw;
            }
        }
        else if (splitList[0] == "connectionqueuesize")
        {
            try
            {
                int newSize = int.Parse(splitList[1]);
                if (GameManager.Instance.GameState == EGameState.Hosting)
                {
                    Debug.Log("Can't change the connection queue size while a server is running");
                    return;
                }
                // Refused entirely while hosting; otherwise capped at 160 like maxplayers.
                GameManager.Instance.ServerConfig.ConnectionQueueSize = Math.Min(160, newSize);
            }
            catch (Exception)
            {
                Debug.Log("Inavlid format");
                throw;
            }
        }
        else if (splitList[0] == "servername")
        {
            try
            {
                if (splitList.Length == 1)
                {
                    Debug.Log("Server name: " + GameManager.Instance.ServerConfig.GameName);
                    return;
                }
                // The name is everything after the keyword and one separator, in its original
                // casing, so spaces in the name are kept.
                GameManager.Instance.ServerConfig.GameName = pCommand.Substring("servername".Length + 1);
                GameManager.Instance.InvalidateServerConfig();
            }
            catch (Exception)
            {
                Debug.Log("Inavlid format");
                throw;
            }
        }
        else if (splitList[0] == "targetfps")
        {
            try
            {
                // With no argument, both the configured target and Unity's actual targetFrameRate
                // are printed.
                if (splitList.Length == 1)
                {
                    Debug.Log("Target fps: " + GameManager.Instance.ServerConfig.TargetFPS);
                    Debug.Log("Real target fps: " + Application.targetFrameRate);
                    return;
                }
                GameManager.Instance.ServerConfig.TargetFPS = int.Parse(splitList[1]);
                GameManager.Instance.InvalidateServerConfig();
            }
            catch (Exception)
            {
                Debug.Log("Inavlid format");
                throw;
            }
        }
        else if (splitList[0] == "queryview")
        {
            if (splitList.Length == 1)
            {
                Debug.Log("Format: queryview <networkviewid>");
            }
            else if (splitList.Length == 2)
            {
                // Looks up a network view by integer id and prints its name, position,
                // manual-management flag, group and owner, then each buffered RPC with its stream
                // length in bytes.
                HNetworkView view = HNetworkManager.Instance.FindView(new HNetworkViewID(
                    int.Parse(splitList[1])));

                if (view == null)
                {
                    Debug.Log("View not found");
                }
                else
                {
                    // The owner label defaults to "unassigned" and stays so if no session is found
                    // for a player owner.
                    string owner = "unassigned";

                    if (view.Owner == uLink.NetworkPlayer.server)
                    {
                        owner = "server";
                    }
                    else if (view.owner == uLink.NetworkPlayer.unassigned)
                    {
                        owner = "unassigned";
                    }
                    else
                    {
                        PlayerSession session = GameManager.Instance.GetSession(view.owner);
                        if (session != null)
                        {
                            owner = session.Identity.Name;
                        }
                    }

                    Debug.LogFormat("Name: {0}\nPosition: {1}\nManually Managed: {2}\nGroupID: {3}\nOwner: {4}\n",
                        view.gameObject.name,
                        view.transform.position,
                        (view.ManuallyManaged ? "true" : "false"),
                        view.GroupId,
                        owner);

                    Debug.Log("Buffered RPCs: ");
                    foreach (var config in view.BufferedRPCs)
                    {
                        Debug.Log(string.Concat(
                            config.RPCName,
                            " (",
                            config.Stream.Stream.ByteLength,
                            ")"));
                    }
                }
            }
        }
        else if (splitList[0] == "quit")
        {
            // With no argument Quit receives 0; one integer argument is passed through, and any
            // other argument count does nothing.
            if (splitList.Length == 1)
            {
                GameManager.Instance.Quit(0);
            }
            else if (splitList.Length == 2)
            {
                GameManager.Instance.Quit(int.Parse(splitList[1]));
            }
        }
        else if (splitList[0] == "cancelquit")
        {
            GameManager.Instance.CancelQuit();
        }
        else if (splitList[0] == "creativemode")
        {
            try
            {
                // 0 turns creative mode off; any other integer turns it on, and a non-number
                // prints the usage.
                int arg = int.Parse(splitList[1]);
                if (arg == 0)
                {
                    GameManager.Instance.ServerConfig.CreativeMode = false;
                }
                else
                {
                    GameManager.Instance.ServerConfig.CreativeMode = true;
                }
            }
            catch (Exception)
            {
                Debug.Log("creativemode <1/0>");
            }
        }
        else if (splitList[0] == "serverstatus")
        {
            if (GameManager.Instance.GameState != EGameState.ClientPlaying)
            {
                Debug.Log("Not connected to a server");
                return;
            }

            // Only asks the server; the status arrives later through the server's reply, not from
            // this call.
            GameManager.Instance.RPC("GetServerStatus", uLink.RPCMode.Server);
        }
        else if (splitList[0] == "playerid")
        {
            // Prints the local identifier and copies it to the clipboard with the same TextEditor
            // method as itemlist.
            string playerId = GameManager.Instance.LocalIdentifier.ToString();
            var te = new TextEditor
            {
                text = playerId
            };
            te.SelectAll();
            te.Copy();
            Debug.Log("LocalId: " + playerId + "(Copied to clipboard)");
        }
        else if (splitList[0] == "rcon")
        {
            // Allowed while playing or while the connection is still pending.
            if (GameManager.Instance.GameState != EGameState.ClientPlaying && GameManager.Instance.GameState != EGameState.ClientPending)
            {
                Debug.Log("Must be connect to a server");
                return;
            }

            // Sends everything after "rcon " in its original casing to this component's RCON
            // method on the server; its output comes back through AppendServerLog.
            RPC("RCON", uLink.RPCMode.Server, pCommand.Substring(splitList[0].Length + 1));
        }
        else if (splitList[0] == "kick")
        {
            // Hosting only. Note that the two usage checks below print a message but do not
            // return.
            if (GameManager.Instance.GameState != EGameState.Hosting)
            {
                Debug.Log("Must be executed on the server");
                return;
            }

            if (splitList.Length == 1)
            {
                Debug.Log("kick <start of playerid> <reason>");
            }

            if (splitList.Length == 2)
            {
                Debug.Log("Must supply a reason");
            }

            try
            {
                // The target is the second token and the reason is the rest of the original
                // command. For "kick 7656 being rude": 4 + 4 + 2 = 10, so the reason starts at
                // index 10 and is "being rude".
                GameManager.Instance.KickPlayer(splitList[1], pCommand.Substring(splitList[0].Length + splitList[1].Length + 2));
            }
            catch (Exception)
            {
                Debug.LogError("Parse failed! Expected format is:\nkick <statusindex> <reason>");
            }
        }
        else if (splitList[0] == "changelevel")
        {
            if (GameManager.Instance.GameState != EGameState.ClientPlaying && GameManager.Instance.GameState != EGameState.Hosting)
            {
                Debug.Log("Not connected to a server");
                return;
            }

            // Allowed on a playing client or a hosting server; the level name is passed
            // lowercased.
            GameManager.Instance.ChangeLevel(splitList[1]);
        }
        else if (splitList[0] == "startnetworkprofiler")
        {
            if (GameManager.Instance.GameState != EGameState.ClientPlaying)
            {
                Debug.Log("Not connected to a server");
                return;
            }

            // Start and stop both send a request to the server's network profiler and need a
            // playing client.
            HNetworkProfiler.Instance.RPC("RequestLogging", uLink.RPCMode.Server);
        }
        else if (splitList[0] == "stopnetworkprofiler")
        {
            if (GameManager.Instance.GameState != EGameState.ClientPlaying)
            {
                Debug.Log("Not connected to a server");
                return;
            }

            HNetworkProfiler.Instance.RPC("StopLogging", uLink.RPCMode.Server);
        }
        else if (splitList[0] == "teleportmarker")
        {
            if (GameManager.Instance.GameState != EGameState.ClientPlaying)
            {
                Debug.Log("Not connected to a server");
                return;
            }

            try
            {
                // Reads the client's current map marker; with no marker manager in the scene the
                // null reference lands in the catch and is logged as a warning.
                var markerData = GameObject.FindObjectOfType<MapWindowClientMarkerManager>().GetMarkerData();
                if (markerData == null)
                {
                    Debug.LogWarning("No marker found");
                    return;
                }

                // Only the horizontal position is sent; the server chooses the height.
                var xy = markerData.Position.xz();
                GameManager.Instance.RPC("TeleportPlayerToPositionXZ", uLink.RPCMode.Server, xy);
            }
            catch (Exception e)
            {
                Debug.LogWarning("error occured trying to teleport player\n" + e);
            }
        }
        else if (splitList[0] == "teleforward")
        {
            // Needs both hosting and an RCON caller, since the player moved is _rconSender; local
            // and chat commands leave it null.
            if (GameManager.Instance.GameState != EGameState.Hosting || _rconSender == null)
            {
                Debug.Log("Must be run on server via RCON");
                return;
            }

            try
            {
                var plTx = _rconSender.WorldPlayerEntity.transform;
                var plCamRot = _rconSender.WorldPlayerEntity.PlayerCamera.SimData.AimCamRotationWorldSpace;

                // Moves the caller 2 units along their aim direction: with an identity aim
                // rotation the offset is (0, 0, 2).
                plTx.transform.position = ((plCamRot * (Vector3.forward * 2f)) + plTx.position);
            }
            catch (Exception e)
            {
                Debug.LogWarning("error occured trying to teleport player\n" + e);
            }
        }
        else if (splitList[0] == "teleport")
        {
            if (GameManager.Instance.GameState != EGameState.ClientPlaying && GameManager.Instance.GameState != EGameState.Hosting)
            {
                Debug.Log("Not connected to a server");
                return;
            }

            if (splitList.Length < 3)
            {
                Debug.Log("invalid format: teleport <fromplayer> <toplayer>");
                return;
            }

            // Three tokens teleport one player to another by name; four tokens form a position.
            // Commas are stripped, so "teleport 10, 20, 30" and "teleport 10 20 30" give the same
            // point.
            if (splitList.Length == 3)
            {
                GameManager.Instance.RPC("TeleportPlayer", uLink.RPCMode.Server, splitList[1], splitList[2]);
            }
            else if (splitList.Length == 4)
            {
                try
                {
                    Vector3 position = new Vector3(float.Parse(splitList[1].Replace(",", string.Empty)), float.Parse(splitList[2].Replace(",", string.Empty)), float.Parse(splitList[3].Replace(",", string.Empty)));
                    GameManager.Instance.RPC("TeleportPlayerToPosition", uLink.RPCMode.Server, position);
                }
                catch (Exception e)
                {
                    Debug.LogWarning("error occured trying to teleport player\n" + e);
                }
            }
        }
        else if (splitList[0] == "saveserver")
        {
            if (GameManager.Instance.GameState != EGameState.Hosting)
            {
                Debug.Log("Must be executed on the server");
                return;
            }

            // The save name is optional and lowercased; without it the name is "autosave_" plus
            // the current map.
            if (splitList.Length > 1)
            {
                StartCoroutine(GameSerializer.Instance.SaveServer(splitList[1], true));
            }
            else
            {
                StartCoroutine(GameSerializer.Instance.SaveServer("autosave_" + GameManager.Instance.ServerConfig.Map, true));
            }
        }
        else if (splitList[0] == "destroyall")
        {
            if (GameManager.Instance.GameState != EGameState.Hosting)
            {
                Debug.Log("Must be executed on the server");
                return;
            }

            if (splitList.Length != 2)
            {
                Debug.Log("Usage: destroyall <partialname>");
                return;
            }

            // Destroys every active, enabled network view whose name contains the argument,
            // ignoring case, and reports how many.
            HNetworkView[] views = FindObjectsOfType<HNetworkView>();
            int destroyedCount = 0;
            foreach (var v in views)
            {
                if (v.isActiveAndEnabled && v.name.ToLower().Contains(splitList[1].ToLower()))
                {
                    destroyedCount++;
                    HNetworkManager.Instance.NetDestroy(v);
                }
            }

            Debug.Log("Destroyed " + destroyedCount + " objects");
        }
        else if (splitList[0] == "count")
        {
            if (GameManager.Instance.GameState != EGameState.Hosting)
            {
                Debug.Log("Must be executed on the server");
                return;
            }

            if (splitList.Length != 2)
            {
                Debug.Log("Usage: count <partialname>");
                return;
            }

            // Same filter as destroyall, but only counts.
            HNetworkView[] views = FindObjectsOfType<HNetworkView>();
            int matchCount = 0;
            foreach (var v in views)
            {
                if (v.isActiveAndEnabled && v.name.ToLower().Contains(splitList[1].ToLower()))
                {
                    matchCount++;
                }
            }

            Debug.Log("Found " + matchCount + " objects");
        }
        else if (splitList[0] == "kill")
        {
            if (GameManager.Instance.GameState != EGameState.ClientPlaying)
            {
                Debug.Log("Not connected to a server");
                return;
            }

            // Client only; the kill request goes through GameManager.
            GameManager.Instance.KillPlayerClient();
        }
        else if (splitList[0] == "disableui")
        {
            try
            {
                // Only "1" disables the UI; a missing argument is swallowed without a message.
                CanvasSettings.DisableUI = splitList[1] == "1";
            }
            catch (Exception)
            {

            }
        }
        else if (splitList[0] == "loadserver")
        {
            if (GameManager.Instance.GameState != EGameState.Hosting)
            {
                Debug.Log("Must be executed on a server");
                return;
            }

            // No try here: a missing save name throws to the caller's catch.
            GameManager.Instance.LoadServer(splitList[1]);
        }
        else if (splitList[0] == "spawn")
        {
            try
            {
                // Arguments: name, then optional rarity, level and seed. Rarity is an ERarity name
                // matched ignoring case; the default seed is random in 0..65534 because
                // Random.Range excludes its integer upper bound.
                string query = splitList[1];

                ushort level = 0;
                ushort seed = (ushort)UnityEngine.Random.Range(0, ushort.MaxValue);
                ERarity rarity = ERarity.Common;

                if (splitList.Length >= 3)
                {
                    rarity = (ERarity)Enum.Parse(typeof(ERarity), splitList[2], true);
                }

                if (splitList.Length >= 4)
                {
                    level = ushort.Parse(splitList[3]);
                }

                if (splitList.Length >= 5)
                {
                    seed = ushort.Parse(splitList[4]);
                }

                HNetworkManager.Instance.SpawnPrefabClient(query, level, seed, rarity);
            }
            catch (Exception)
            {
                Debug.LogError("Incorrect format: spawn <name> ... <rarity> <level> <seed>");
            }
        }
        else if (splitList[0] == "spawnb")
        {
            try
            {
                // Same defaults as spawn, but the level is read from position 3 and the seed from
                // 4, and position 2 is not read: "spawnb name x 5 9" gives level 5 and seed 9.
                string query = splitList[1];

                ushort level = 0;
                ushort seed = (ushort)UnityEngine.Random.Range(0, ushort.MaxValue);

                if (splitList.Length > 3)
                {
                    level = ushort.Parse(splitList[3]);
                }

                if (splitList.Length > 4)
                {
                    seed = ushort.Parse(splitList[4]);
                }

                HNetworkManager.Instance.SpawnBuilderClient(query, level, seed);
            }
            catch (Exception)
            {
                Debug.LogError("Incorrect format: spawn <name> ... <rarity> <level> <seed>");
            }
        }
        else if (splitList[0] == "spawnlist")
        {
            try
            {
                // Prints the type-instance index and name of every SpawnObjectBuilder, optionally
                // filtered by a lowercased substring.
                List<SpawnObjectBuilder> builderObjs = new List<SpawnObjectBuilder>();
                RuntimeHurtDB.Instance.GetOrderedAssetsAssignableToType<SpawnObjectBuilder>(builderObjs);

                foreach (var builder in builderObjs)
                {
                    if (splitList.Length > 1 && !builder.name.ToLower().Contains(splitList[1]))
                    {
                        continue;
                    }

                    Debug.Log(RuntimeHurtDB.Instance.GetTypeInstanceIndex(builder) + " " + builder.name);
                }
            }
            catch (Exception)
            {
                Debug.LogError("Incorrect format: spawn <name> ... <rarity> <level> <seed>");
            }
        }
        else if (splitList[0] == "debug")
        {
            if (splitList.Length != 2)
            {
                Debug.Log("Invalid use of debug - format is `debug 1` or `debug 0`");
            }

            // Only "1" and "0" change the debug state; anything else prints the usage line.
            switch (splitList[1])
            {
                case "1":
                    InstantDebug.Instance.SetEnabled(true);
                    break;
                case "0":
                    InstantDebug.Instance.SetEnabled(false);
                    break;
                default:
                    Debug.Log("Invalid use of debug - format is `debug 1` or `debug 0`");
                    break;
            }
        }
        else if (splitList[0] == "playerlootmode")
        {
            // Any argument count other than one prints the list of modes; the number then selects
            // the loot mode on the survival game mode's configuration.
            if (splitList.Length != 2)
            {
                Debug.Log("Usage: playerlootmode <modenumber>");
                Debug.Log("0: Drop everything (default)");
                Debug.Log("1: Drop backpack contents only");
                Debug.Log("2: Drop backpack + 1 random item");
                Debug.Log("3: Drop backpack + 2 random item");
                Debug.Log("4: Drop backpack + 3 random item");
                Debug.Log("5: Drop Nothing");
                Debug.Log("6: Destroy Everything");
                return;
            }

            Debug.LogWarning("Alternate loot modes are currently experimental and may not work properly.");
            var survModeConfig = GameManager.Instance.GetGameMode<GameModeSurvival>();
            switch (splitList[1])
            {
                case "0":
                    survModeConfig.Configuration.LootMode = EServerPlayerLootMode.Everything;
                    break;
                case "1":
                    survModeConfig.Configuration.LootMode = EServerPlayerLootMode.BackpackOnly;
                    break;
                case "2":
                    survModeConfig.Configuration.LootMode = EServerPlayerLootMode.BackpackOnlyPlusOne;
                    break;
                case "3":
                    survModeConfig.Configuration.LootMode = EServerPlayerLootMode.BackpackOnlyPlusTwo;
                    break;
                case "4":
                    survModeConfig.Configuration.LootMode = EServerPlayerLootMode.BackpackOnlyPlusThree;
                    break;
                case "5":
                    survModeConfig.Configuration.LootMode = EServerPlayerLootMode.None;
                    break;
                case "6":
                    survModeConfig.Configuration.LootMode = EServerPlayerLootMode.DestroyAll;
                    break;
                default:
                    Debug.Log("Invalid use of playerlootmode - Usage: playerlootmode <modenumber>");
                    break;
            }
        }
        else if (splitList[0] == "deleteprefs")
        {
            // Clears every PlayerPrefs entry at once, not only those managed by
            // ConfigurationManager.
            PlayerPrefs.DeleteAll();
            Debug.Log("Deleted all player preferences.");
        }
        else if (splitList[0] == "deletepreference")
        {
            if (splitList.Length < 2)
            {
                Debug.LogError("Format Exception: expected deletepreference <key>");
                return;
            }

            // The original-case tokens are joined with single spaces, so keys that contain spaces
            // can be named: "deletepreference My Key" looks up "My Key".
            StringBuilder keyName = new StringBuilder(raw[1]);
            for (int i = 2; i < raw.Length; i++)
            {
                keyName.Append(" ");
                keyName.Append(raw[i]);
            }

            if (!ConfigurationManager.HasKey(keyName.ToString()))
            {
                Debug.LogError(string.Format("No key with name '{0}' found!", keyName));
                return;
            }

            ConfigurationManager.DeleteKey(keyName.ToString());
            Debug.Log(string.Format("Deleted key with name '{0}'", keyName));
        }
        else if (splitList[0] == "dumpleaks")
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Ref tracked behaviors: ");
            // Each registered leak tracker value is an expression that is compiled and invoked on
            // the spot to read its current value.
            foreach (var leaker in LeakTracker.RegisteredLeakers)
            {
                sb.AppendLine("\t" + leaker.Key + " : " + leaker.Value.Compile()());
            }

            sb.AppendLine("BitStream Counts: ");
            // Bit-stream and generic pool counts are appended into the same builder, so everything
            // appears in one log entry.
            HNetworkManager.Instance.BitStreamPool.DumpStreamLeaks(sb);
            sb.AppendLine("Generic Pools: ");
            ClassInstancePool.Instance.DumpPoolCounts(sb);

            Debug.Log(sb.ToString());
        }
        else if (splitList[0] == "dumpmeshcombiner")
        {
            MeshCombiner.DumpState();
        }
        else if (splitList[0] == "dumpitemdisplaydata")
        {
            ItemDisplayDataManager.Instance.DumpDataCache();
        }
        else if (splitList[0] == "dumpcmdargs")
        {
            string output = "Command line arguments:";
            // Lists the process's command-line arguments one per line, starting with the
            // executable path as .NET returns it.
            string[] args = Environment.GetCommandLineArgs();
            for (int i = 0; i < args.Length; i++)
            {
                output += string.Format("\n{0}", args[i]);
            }

            Debug.Log(output);
        }
        else if (splitList[0] == "time")
        {
            // Prints nothing if no TimeManager exists.
            if (TimeManager.HasInstance())
            {
                Debug.Log(TimeManager.Instance.GetCurrentGameTime().ToString());
            }
        }
        else if (splitList[0] == "spawncooldown")
        {
            try
            {
                var gm = GameManager.Instance;
                // Allowed only when not hosting, so the survival configuration is set before a
                // server starts; both floats are required.
                if (gm.GameState != EGameState.Hosting)
                {
                    var modeConfig = gm.GetGameMode<GameModeSurvival>().Configuration;

                    modeConfig.RespawnTimeCooldownSpeed = float.Parse(splitList[1]);
                    modeConfig.RespawnTimeCooldownIncrement = float.Parse(splitList[2]);
                }
                else
                {
                    Debug.LogError("Cannot change respawn vars while hosting, please restart your server with these in the autoexec.cfg");
                }
            }
            catch (Exception)
            {
                Debug.LogError("Error! Expected: spawncooldown <cooldown speed> <cooldown increment>");
            }
        }
        else if (splitList[0] == "dumpres")
        {
            // Width and height come from the current window size, while the refresh rate comes
            // from the display's current resolution.
            var res = Screen.currentResolution;
            Debug.Log(string.Format(
                "Current Resolution: {0}x{1} {2}hz Full:{3}",
                Screen.width,
                Screen.height,
                res.refreshRate,
                Screen.fullScreen));
        }
        else if (splitList[0] == "setres")
        {
            try
            {
                var res = int.Parse(splitList[1]);
                // bool.Parse accepts only "true" or "false" (the token is already lowercased), so
                // "1" throws. The index refers to the list printed by reslist.
                var isFullScreen = bool.Parse(splitList[2]);
                OptionsManager.Instance.SetResolutionFromIndex(res, isFullScreen);
            }
            catch (Exception e)
            {
                Debug.LogWarning("things went wrong setting res\ntry 'setres <resolutionIndex> <fullscreen>'\nuse 'reslist' to find matching resolution index");
                Debug.LogError(e);
            }
        }
        else if (splitList[0] == "reslist")
        {
            // Prints the resolutions OptionsManager offers, each with the index setres expects.
            var res = OptionsManager.GetResolutions();
            string resolutionString = string.Format("{0} compatible resolutions found for screen", res.Length);
            var index = 0;
            foreach (var r in res)
            {
                resolutionString += string.Format("\n{3}: {0}x{1} {2}hz", r.width, r.height, r.refreshRate, index);
                index++;
            }
            Debug.Log(resolutionString);
        }
        else if (splitList[0] == "setdisplay")
        {
            try
            {
                var display = int.Parse(splitList[1]);
                // The work happens over several frames in SetDisplayCR.
                StartCoroutine(SetDisplayCR(display));
            }
            catch (Exception e)
            {
                Debug.LogWarning(string.Format("things went wrong setting display\n{0}", e));
            }
        }
        else if (splitList[0] == "dumpresopt")
        {
            // Lists Unity's own resolution list without indices, unlike reslist.
            var resolutions = Screen.resolutions;
            string resolutionString = "resolution options:";
            for (int i = 0; i < resolutions.Length; i++)
            {
                resolutionString += string.Format("\n{0}x{1} {2}hz", resolutions[i].width, resolutions[i].height, resolutions[i].refreshRate);
            }
            Debug.Log(resolutionString);
        }
        else if (splitList[0] == "dumpdisplay")
        {
            // Reads the same preference key that SetDisplayCR writes, defaulting to 0.
            var setDisplay = ConfigurationManager.GetInt("UnitySelectMonitor", 0);
            Debug.Log(string.Format("display index: {0}", setDisplay));
        }
        else if (splitList[0] == "bdccache")
        {
            // Stores everything after the keyword in its original casing, including the separating
            // space, since the Substring start has no +1.
            PlayerPrefs.SetString("bdccache", pCommand.Substring("bdccache".Length));
        }
        else if (splitList[0] == "dumpitemsubs")
        {
            // The four item-subscription dumps below all need uLink to be running as a server.
            if (!uLink.Network.isServer)
            {
                Debug.LogError("dumpitemsubs must be run on server by an admin");
                return;
            }

            GlobalItemManager.Instance.DumpAllItemSubscribers();
        }
        else if (splitList[0] == "dumpemptyitemsubs")
        {
            if (!uLink.Network.isServer)
            {
                Debug.LogError("dumpemptyitemsubs must be run on server by an admin");
                return;
            }

            GlobalItemManager.Instance.DumpAllZeroSubs();
        }
        else if (splitList[0] == "dumpambersubs")
        {
            if (!uLink.Network.isServer)
            {
                Debug.LogError("dumpambersubs must be run on server by an admin");
                return;
            }

            GlobalItemManager.Instance.DumpAmberSubs();
        }
        else if (splitList[0] == "checkitemsubpooling")
        {
            if (!uLink.Network.isServer)
            {
                Debug.LogError("checkitemsubpooling must be run on server by an admin");
                return;
            }

            GlobalItemManager.Instance.CheckItemSubPooling();
        }
        else
        {
            // Fallback for any first token not matched above, echoed in lower case.
            Debug.Log("Unknown command: " + splitList[0]);
        }
    }

    /// <summary>
    /// Switches the game to another monitor: it stores the index under the preference key
    /// dumpdisplay reads, waits a frame, closes the console window, then resizes in two steps a
    /// frame apart, first to a 1x1 window and then to the chosen resolution.
    /// </summary>
    public IEnumerator SetDisplayCR(int index)
    {
        // Fullscreen state is read before any change, so the final resize restores it.
        var fullscreen = Screen.fullScreen;

        ConfigurationManager.SetInt("UnitySelectMonitor", index);

        yield return null;

        var console = WindowManager.GetWindow<ConsoleUIManager>(false);
        console.Close();

        // The target size is the last entry of Screen.resolutions, taken before the 1x1 step
        // changes the window.
        var newRes = Screen.resolutions[Screen.resolutions.Length - 1];
        Screen.SetResolution(1, 1, false);

        yield return null;

        Screen.SetResolution(newRes.width, newRes.height, fullscreen);
    }

    /// <summary>
    /// Every console line passes through here: it is written to the Unity log, stored in the
    /// history at the head index, and, during an RCON call, added to the reply buffer.
    /// </summary>
    public void AppendLine(string pCommand)
    {
        Debug.Log(pCommand);

        LogLines.GetForSave(_headLineIndex++).Data.Text = pCommand;

        if (_tempCapturing)
        {
            // In the capture, each line gets a newline and an "SVR>>" prefix, except that a line
            // that is exactly "." gets no newline. Lines "a", ".", "b" become
            // "\nSVR>>aSVR>>.\nSVR>>b".
            _tempCapture.Append(pCommand != "." ? "\n" : string.Empty);
            _tempCapture.Append("SVR>>" + pCommand);
        }
    }

    /// <summary>
    /// Client side of the RCON reply. The server ignores it; a client adds the whole captured text
    /// as one history entry.
    /// </summary>
    [uLink.RPC]
    public void AppendServerLog(string log)
    {
        if (uLink.Network.isServer)
        {
            return;
        }

        AppendLine(log);
    }

    /// <summary>
    /// RCON reply buffer, cleared at the start of each RCON call.
    /// </summary>
    StringBuilder _tempCapture;
    /// <summary>
    /// True only while RCON runs a command; AppendLine checks it to decide whether to capture.
    /// </summary>
    bool _tempCapturing;
    /// <summary>
    /// The admin session that issued the current RCON command, null at all other times. The Oxide
    /// hook and teleforward read it.
    /// </summary>
    PlayerSession _rconSender;

    /// <summary>
    /// Server side of RCON: checks that the sender is an admin, runs the command with output
    /// capture on, and sends the captured text back to that sender only.
    /// </summary>
    [uLink.RPC]
    public void RCON(string command, uLink.NetworkMessageInfo info)
    {
        PlayerSession session = GameManager.Instance.GetSession(info.sender);
        if (!session.IsAdmin)
        {
            return;
        }

        _rconSender = session;
        Debug.Log(string.Format("RCON EXECUTE {0}({1}): {2}", session.Identity.Name, session.SteamId, command));

        // Clearing the buffer before capture starts keeps output from an earlier call out of this
        // reply.
        _tempCapture.Length = 0;
        _tempCapturing = true;

        try 
        {
            // The command runs synchronously, so only output logged during this call is captured;
            // output from coroutines it starts appears later and is not sent back.
            ExecuteCommandRaw(command);
        }
        catch (Exception e)
        {
            // A failure is added to the reply as well as logged, so the caller sees the message.
            _tempCapture.AppendLine("Exception: " + e.Message);
            Debug.LogException(e);
        }

        // Capture stops before the reply RPC is sent, so nothing logged while sending is added to
        // the buffer.
        _tempCapturing = false;

        RPC("AppendServerLog", info.sender, _tempCapture.ToString());

        // Cleared last, so _rconSender stays set for the whole command and is null again for later
        // local or chat commands.
        _rconSender = null;
    }
}
