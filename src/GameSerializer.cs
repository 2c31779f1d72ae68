/*
 * Persists the hosted server's world to a compressed .hwb file and restores it at startup. Saving
 * runs in two phases: SaveServerRoutine snapshots players, structures, generic world objects and
 * items on the main thread, optionally spreading the work across frames, then either writes at
 * once or raises _pendingSave so the background thread started in Start calls SaveFromPending to
 * serialize, compress and write the file. Loading reads the sections back in the same order:
 * version, mod data, items, players, world, then game mode state. The shared lists and streams are
 * filled by the routine and cleared by the writer, so _isSaving keeps a second save from starting
 * until the first is written.
 */
using Frankfort.Threading;
using HurtworldSerialization;
using Modding;
using Oxide.Core;
using Steamworks;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using BitStream = uLink.BitStream;

public class GameSerializer : Singleton<GameSerializer>
{
	public System.Version LastIncompatibleVersion
	{
		get { return new System.Version(0, 9, 0, 0); }
	}

	/// <summary>
	/// Buffer for the complete save file, reused by every write; SaveFromPending clears it before
	/// writing.
	/// </summary>
	private readonly BitStreamPooled _saveStream;
	private readonly List<StructureManagerServer> _structureManagerCache;
	private readonly List<GameObjectSerializationContainer> _genericContainers;
	private readonly List<StructureSerializationContainer> _structureContainers;
	private readonly List<PlayerIdentity> _identityList;
	private readonly List<GameObjectSerializer> _serializationCache;
	private readonly List<ItemObject> _itemSerializationCache = new List<ItemObject>();
	/// <summary>
	/// Holds every serialized item record built on the main thread; SaveFromPending copies its
	/// bytes into the save as one block, which LoadCurrent reads back as a nested stream.
	/// </summary>
	private BitStreamPooled _itemStream;
	/// <summary>
	/// Scratch stream for a single item record, so its byte length can be checked before it is
	/// appended to _itemStream.
	/// </summary>
	private BitStreamPooled _itemRecordStream;
	/// <summary>
	/// Stored by SaveServer only while the routine is still running after its first step; while it
	/// is non-null, further SaveServer calls are ignored and CancelCurrentSave can stop the
	/// routine.
	/// </summary>
	private Coroutine _currentSaveCoroutine;
	/// <summary>
	/// Set true by SaveServerRoutine whenever it exits, letting SaveServer tell whether the routine
	/// already finished inside StartCoroutine.
	/// </summary>
	private bool _saveRoutineDone;
	/// <summary>
	/// When true, a world record that fails to parse is logged and skipped instead of aborting the
	/// load.
	/// </summary>
	public static bool ForceLoad = false;
	public bool IsLoading = false;
	public bool Active = false;
	/// <summary>
	/// Written by the main thread and polled by the save thread every 500 ms; true means the
	/// snapshot lists and item stream are ready to be written.
	/// </summary>
	private bool _pendingSave = false;
	/// <summary>
	/// True from the start of snapshotting until SaveFromPending finishes or the save is cancelled;
	/// SaveServerRoutine refuses to start while it is set.
	/// </summary>
	private bool _isSaving = false;
	private string _filename;
	private Thread _savegameThread;
	/// <summary>
	/// Time.time of the last backup; starting at 0 means the first backup happens once Time.time
	/// exceeds the backup interval.
	/// </summary>
	private float _lastBackupSave = 0;

	/// <summary>
	/// These counts are set during load and read only by the completion log in LoadCurrent.
	/// </summary>
	private int _itemDefCount;
	private int _playerIdentitiesCount;
	private int _constructionsCount;

	public Version CurrentlyLoadedSavegameVersion;
	/// <summary>
	/// UTC timestamp as an int from DateTimeX.ToUtcInt; -1 until a load or a new save sets it.
	/// </summary>
	public int CurrentSaveCreationTimestamp = -1;

	public GameSerializer()
	{
		_identityList = new List<PlayerIdentity>();
		_saveStream = new BitStreamPooled();
		_itemStream = new BitStreamPooled();
		_itemRecordStream = new BitStreamPooled();
		_structureContainers = new List<StructureSerializationContainer>();
		_genericContainers = new List<GameObjectSerializationContainer>();
		_structureManagerCache = new List<StructureManagerServer>();
		_serializationCache = new List<GameObjectSerializer>();
		_pendingSave = false;
	}

	public void Start()
	{
		Active = true;
		// The thread loops until OnDestroy clears Active; Update shuts the server down if this
		// thread is found missing or dead while hosting.
		StartCoroutine(AutoSaveServer());

		// Start multi-threaded save
		_savegameThread = Loom.StartSingleThread(SaveGameThread, System.Threading.ThreadPriority.Normal, true);
	}

	#region Saving

	private IEnumerator AutoSaveServer()
	{
		// The first check comes 500 seconds after Start, and each later check 300 seconds after
		// the previous one completes.
		yield return new WaitForSeconds(500);
		while (true)
		{
			var serverConfig = Singleton<GameManager>.Instance.ServerConfig;
			if (Singleton<GameManager>.Instance.GameState == EGameState.Hosting && !Singleton<GameManager>.Instance.IsShuttingDown() && serverConfig.AutosaveEnabled)
			{
				// With async left true, SaveServer returns once the routine is started, so this
				// wait does not cover writing the file.
				yield return StartCoroutine(SaveServer("autosave_" + serverConfig.Map));
				// A backup follows a save only when more than AutoBackupInterval seconds of
				// Time.time have passed since the last one; an interval of 0 or less disables
				// backups.
				if (serverConfig.AutoBackupInterval > 0 && Time.time - _lastBackupSave > serverConfig.AutoBackupInterval)
				{
					SerializationUtilities.Backup("autosave_" + serverConfig.Map);
					_lastBackupSave = Time.time;
				}
			}
			yield return new WaitForSeconds(300);
		}
	}


	private void SaveGameThread()
	{
		System.Threading.Thread.Sleep(5);
        // The thread only touches the shared lists after the main-thread routine has finished
        // gathering and set _pendingSave.
        while (Active)
		{
			// If Host, check for pending saves and process
			if (Singleton<GameManager>.Instance.GameState == EGameState.Hosting && _pendingSave)
			{
				SaveFromPending();
				Loom.DispatchToMainThread(() => Debug.Log("Writing to disk completed from background thread"), false, true);
			}

			System.Threading.Thread.Sleep(500);
		}
	}

    public void Update()
    {
        if (Singleton<GameManager>.Instance.GameState == EGameState.Hosting)
        {
            // Pending async saves are written only by this thread, so without it the server is
            // shut down rather than left running with saves that never reach disk.
            if (_savegameThread == null || !_savegameThread.IsAlive)
            {
                Debug.LogError("Save thread was null! Restarting now.");
                GameManager.ForceQuit();
            }
        }
    }

    /// <summary>
    /// The section order here must match LoadCurrent exactly: version, mod data, item block, player
    /// identities, creation timestamp, generic objects, structures, game mode. Each section
    /// rethrows after logging, so a failure stops the file from being written; only game mode
    /// errors are logged and the file still written.
    /// </summary>
    private void SaveFromPending()
	{
		_saveStream.Clear();
		var writeStream = _saveStream.Stream;
		try
		{
			writeStream.Write(Singleton<GameManager>.Instance.Version);
			Singleton<ModManagerServer>.Instance.WriteToStream(writeStream);
		}
		catch (Exception e)
		{
			Debug.Log("Exception in mod data serialize A " + e.Message + " " + e.StackTrace);        
			throw;
		}
		try
		{
			// Items go in as one byte block so the loader can read them back as a separate stream.
			writeStream.WriteBytes(_itemStream.Stream._data);
		}
		catch (Exception e)
		{
			Debug.Log("Exception in Item serialize A " + e.Message + " " + e.StackTrace);
			throw;
		}
		try
		{
			// Per player: SteamID, name, starter base count as Int16, then flag-prefixed optional
			// state bytes and customisation.
			writeStream.WriteInt32(_identityList.Count);
			for (int i = 0; i < _identityList.Count; i++)
			{
				var player = _identityList[i];
				writeStream.WriteUInt64(player.SteamId.m_SteamID);
				writeStream.WriteString(player.Name);
				writeStream.WriteInt16((short)player.StarterBaseCount);
				// A false flag records null, so the loader restores null rather than reading
				// bytes.
				if (player.PlayerStateByes == null)
				{
					writeStream.WriteBoolean(false);
				}
				else
				{
					writeStream.WriteBoolean(true);
					writeStream.WriteBytes(player.PlayerStateByes);
				}
				if (player.Customisation == null)
				{
					writeStream.WriteBoolean(false);
				}
				else
				{
					writeStream.WriteBoolean(true);
					player.Customisation.WriteToStream(writeStream);
				}
			}
		}
		catch (Exception e)
		{
			Debug.Log("Exception in Player serialize A " + e.Message + " " + e.StackTrace);
			throw;
		}
		try
		{
			// The creation timestamp leads the world section because LoadWorld reads it first to
			// decide on wipes.
			writeStream.WriteInt32(CurrentSaveCreationTimestamp);
			writeStream.WriteInt32(_genericContainers.Count);
			for (int i = 0; i < _genericContainers.Count; i++)
			{
				var container = _genericContainers[i];
				writeStream.WriteString(container.Guid);
				writeStream.WriteVector3(container.Position.V3);
				writeStream.WriteQuaternion(container.Rotation.Q);
				// Each component is stored as its type name plus an opaque byte payload.
				writeStream.WriteInt32(container.ComponentData.Length);
				for (int j = 0; j < container.ComponentData.Length; j++)
				{
					var customData = container.ComponentData[j];
					writeStream.WriteString(customData.ComponentType);
					writeStream.WriteBytes(customData.Data);
				}
			}
			writeStream.WriteInt32(_structureContainers.Count);
			for (int i = 0; i < _structureContainers.Count; i++)
			{
				var container = _structureContainers[i];
				writeStream.WriteVector3(container.Position.V3);
				writeStream.WriteQuaternion(container.Rotation.Q);
				writeStream.WriteInt32(container.LastModified);
				writeStream.WriteInt32(container.AttachmentCount);
				for (int j = 0; j < container.AttachmentCount; j++)
				{
					StructureAttachment attachment = container.Attachments[j];
					attachment.Identifier.Serialise(writeStream);
					writeStream.WriteUInt16(attachment.Type);
					writeStream.WriteVector3(attachment.Position.V3);
					writeStream.WriteQuaternion(attachment.Rotation.Q);
					writeStream.WriteByte((byte)attachment.LocalAttachmentIndex);
					writeStream.WriteBoolean(true);
					attachment.Properties.Serialize(writeStream);
				}
			}
		}
		catch (Exception e)
		{
			Debug.Log("Exception in World serialize A " + e.Message + " " + e.StackTrace);
			throw;
		}

		try
		{
		    var gameMode = Singleton<GameManager>.Instance.GameMode;
            if (gameMode != null)
                gameMode.WriteToSave(writeStream);
        }
		catch (Exception ex)
		{
			Debug.LogException(ex);
		}
		// The whole buffer is compressed and written; the snapshot lists are cleared only after
		// the write, and clearing _pendingSave and _isSaving last lets the next save begin.
		File.WriteAllBytes(SerializationUtilities.GetSavePath() + _filename + ".hwb", Compressor.Compress(writeStream._data));
		_genericContainers.Clear();
		_structureContainers.Clear();
		_identityList.Clear();
		_pendingSave = false;
		_isSaving = false;
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		Active = false;
	}

	public bool IsSaving()
	{
		return _isSaving;
	}

	/// <summary>
	/// Unity runs a started coroutine up to its first yield before StartCoroutine returns. When
	/// SaveServerRoutine exits within that step, as with an early abort or a non-async save that
	/// never yields, _saveRoutineDone is already true and _currentSaveCoroutine stays null; storing
	/// the finished coroutine would block every later save.
	/// </summary>
	public IEnumerator SaveServer(string filename, bool async = true)
	{
		// The hook fires even when the save is then skipped.
		Interface.CallHook("OnServerSave");
		if (Singleton<GameManager>.Instance.IsTimelockClosed)
		{
			Debug.Log("Ignoring save due to server being closed");
			yield break;
		}
		if (_currentSaveCoroutine != null)
		{
			Debug.Log("There is already a save in progress");
			yield break;
		}
		_saveRoutineDone = false;
		var saveRoutine = StartCoroutine(SaveServerRoutine(filename, async));
		if (!_saveRoutineDone)
			_currentSaveCoroutine = saveRoutine;
		// Only non-async callers wait for the routine; async callers return immediately.
		if (!async)
			yield return saveRoutine;
	}

	private IEnumerator SaveServerRoutine(string filename, bool async = true)
	{
	    // Early exits also set _saveRoutineDone so SaveServer does not record the coroutine.
	    if (_isSaving)
	    {
	        Debug.Log("Save aborted, already one in progress");
	        _saveRoutineDone = true;
            yield break;
        }

	    Exception getPermException;
	    // Without write access the server quits rather than running on with saves that cannot
	    // persist.
	    if (!SerializationUtilities.HasWritePermissionOnSaveDir(out getPermException))
	    {
	        Debug.LogError(string.Format("Unable to save game, make sure you have sufficient file priviliges.\n{0}", getPermException.ToString()));
	        Singleton<GameManager>.Instance.Quit();
	        _saveRoutineDone = true;
            yield break;
	    }

	    _isSaving = true;

		Debug.Log("Starting game save to file " + SerializationUtilities.GetSavePath() + filename + ".hwb");
		_filename = filename;
		// Each live player first copies its entity state into its identity; failures are logged
		// per player so one bad entity does not stop the save.
		foreach (var player in Singleton<GameManager>.Instance.GetIdentifierMap().Values)
			try
			{
				player.WriteFromEntity();
			}
			catch (Exception e)
			{
				Debug.Log("Exception in save coroutine C " + e.Message + " " + e.StackTrace);
			}
		if (async)
			yield return null;
		try
		{
			_identityList.Clear();
			// Clones are stored for the writer rather than the identities held in the map.
			_identityList.AddRange(Singleton<GameManager>.Instance.GetIdentifierMap().Select(x => x.Value.Clone()));
		}
		catch (Exception e)
		{
			Debug.Log("Exception in save coroutine D " + e.Message + " " + e.StackTrace);
		}
		if (async)
			yield return null;

		// Managers are copied into a list first, then each produces a container; in async mode one
		// manager is processed per frame to spread the cost.
		var structureEnumerator = RefTrackedBehavior<StructureManager>.GetEnumerator();
		_structureManagerCache.Clear();
		while (structureEnumerator.MoveNext())
			_structureManagerCache.Add(structureEnumerator.Current.Value as StructureManagerServer);

		_structureContainers.Clear();
		var structureList = _structureContainers;
		for (int i = 0; i < _structureManagerCache.Count; i++)
		{
			var manager = _structureManagerCache[i];
			if (manager == null) continue;
			try
			{
				StructureSerializationContainer container = manager.GetSerializationContainer();
				if (container != null)
					structureList.Add(container);
			}
			catch (Exception e)
			{
				Debug.Log("Exception in save coroutine A " + e.Message + " " + e.StackTrace);
			}
			if (async)
				yield return null;
		}
		_serializationCache.Clear();
		var serializationObjectsEnum = RefTrackedBehavior<GameObjectSerializer>.GetEnumerator();
		while (serializationObjectsEnum.MoveNext())
			_serializationCache.Add(serializationObjectsEnum.Current.Value);
		_genericContainers.Clear();
		var worldObjectList = _genericContainers;
		for (int i = 0; i < _serializationCache.Count; i++)
		{
			try
			{
				var serializer = _serializationCache[i];
				// Equals(null) also catches Unity objects that were destroyed but are still
				// referenced, since UnityEngine.Object reports those as equal to null.
				if (serializer == null || serializer.Equals(null))
					continue;
				GameObjectSerializationContainer container = serializer.GetContainer();
				if (container != null)
					worldObjectList.Add(container);
			}
			catch (Exception e)
			{
				Debug.Log("Exception in save coroutine B " + e.Message + " " + e.StackTrace);
			}
			if (async)
				yield return null;
		}
		_itemSerializationCache.Clear();
		var itemEnum = Singleton<GlobalItemManager>.Instance.GetItemEnumeration();
		while (itemEnum.MoveNext())
			_itemSerializationCache.Add(itemEnum.Current.Value);
		if (async)
			yield return null;
		_itemStream.Clear();
		// The count is written first; each item then adds its record, or a UInt16 zero if it
		// failed, so one entry is written per counted item.
		_itemStream.Stream.WriteInt32(_itemSerializationCache.Count);
		for (int i = 0; i < _itemSerializationCache.Count; i++)
		{
			var itemObject = _itemSerializationCache[i];
			try
			{
				_itemRecordStream.Clear();
				ItemSerializer.WriteFullItemWithAssetGuid(_itemRecordStream.Stream, itemObject);
				// Bits are rounded up to whole bytes: 17 bits gives (17 + 7) >> 3 = 3 bytes. A
				// record of 65534 bytes or more is rejected through the catch below.
				int length = _itemRecordStream.Stream._bitCount + 7 >> 3;
				if (length >= UInt16.MaxValue - 1)
					throw new Exception("Item definition too long, item " + itemObject.GetNameKey() + " length " + length);
				_itemStream.WriteBitStream(_itemRecordStream.Stream);
			}
			catch (Exception e)
			{
				_itemStream.Stream.WriteUInt16(0);
				if (itemObject != null)
					Debug.LogFormat("ItemId: {0} GeneratorNull: {1} Container: {2} StackSize: {3}", itemObject.ItemId, itemObject.Generator.GetIsNullString(), itemObject.GetContainer() != null ? itemObject.GetContainer().name : "Null", itemObject.StackSize);
				Debug.LogException(e);
			}
			// In async mode the routine yields after items 0, 20, 40 and so on, spreading item
			// serialization over frames.
			if (i % 20 == 0)
				if (async)
					yield return null;
		}


		// Async saves hand off to the save thread through _pendingSave; sync saves write on this
		// thread before the routine ends.
		if (async)
		{
			Debug.Log("Finished writing containers for save, waiting on save thread");
			_pendingSave = true;
		}
		else
		{
			Debug.Log("Finished writing containers for save, starting writing to disk");
			SaveFromPending();
			Debug.Log("Writing to disk completed from main thread");
		}
		_currentSaveCoroutine = null;
		_saveRoutineDone = true;
	}

	#endregion

	#region Loading

	/// <summary>
	/// A missing file means a fresh world: the creation timestamp is set to now and nothing is
	/// read. A file that cannot be read or decompressed shuts the server down.
	/// </summary>
	public void LoadServer(string filename)
	{
		var path = SerializationUtilities.GetSavePath() + filename + ".hwb";
		if (!File.Exists(path))
		{
			Interface.CallHook("OnNewSave", filename);
			CurrentSaveCreationTimestamp = DateTimeX.ToUtcInt(DateTime.UtcNow);
			Debug.Log(string.Format("No savegame found at {0}, starting new server at time {1}.", SerializationUtilities.GetSavePath() + filename, DateTimeX.FromUTCInt(CurrentSaveCreationTimestamp)));
			return;
		}
		Debug.Log("Loading server state from file " + path);
		var identifierMap = Singleton<GameManager>.Instance.GetIdentifierMap();
        BitStream deCompressStream;
	    try
	    {
	        var fileBytes = File.ReadAllBytes(path);
	        deCompressStream = new BitStream(Compressor.Decompress(fileBytes), false);
	    }
        catch (Exception e)
	    {
	        Debug.LogError(string.Format("Loading savegame failed\n{0}\n{1}", e.Message, e.StackTrace));
	        GameManager.ForceQuit();
	        return;
	    }

        LoadCurrent(deCompressStream, identifierMap, filename);
    }


	/// <summary>
	/// Reads the sections in the order SaveFromPending wrote them. Failures in the item, player,
	/// world or game mode stages are logged and followed by ForceQuit; inside the game mode stage,
	/// read errors alone are logged and ignored.
	/// </summary>
	private void LoadCurrent(BitStream loadStream, Dictionary<CSteamID, PlayerIdentity> identifierMap, string filename)
	{
		IsLoading = true;
		// Store loaded version
		CurrentlyLoadedSavegameVersion = loadStream.Read<System.Version>();

		Debug.Log("Saved with version " + CurrentlyLoadedSavegameVersion);

		// Handle existing saves that were were saved with an unsupported version
		if (CurrentlyLoadedSavegameVersion <= LastIncompatibleVersion)
		{
			Debug.LogError("This save is incompatible with the latest version of Hurtworld. Moving savegame to AutoWipes folder and loading a fresh game.");
			string path = SerializationUtilities.GetSavePath() + filename;
			SerializationUtilities.DoWipe(path);
			return;
		}


		// Check that all relevant mods to this save have been loaded
		if (!Singleton<ModManagerServer>.Instance.SaveDependenciesLoaded(loadStream))
		{
			Debug.LogError("Failed to load server due to it depending on missing mods!");
            GameManager.ForceQuit();
            return;
        }

        try
		{
			var itemStream = new BitStream(loadStream.ReadBytes(), false);
			var itemCount = itemStream.ReadInt32();
			_itemDefCount = itemCount;
			// Starts at 1, so an empty item block still sets a max of 1; with ids 3, 17 and 9 the
			// max becomes 17 and is passed to SetMaxItemId.
			int maxItemId = 1;
			for (int i = 0; i < itemCount; i++)
			{
				// Each record is read from its own leased frame, and a record that fails to parse
				// is logged before the next one is read.
				BitStreamPooled readBitStreamFrameLease = BitStreamExtensions.ReadBitStreamFrameLease(itemStream);
				try
				{
					var itemObject = ItemSerializer.ReadFullItemWithAssetGuid(readBitStreamFrameLease.Stream);

					if (itemObject != null)

					{

						maxItemId = Math.Max(maxItemId, itemObject.ItemId);
					}
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}

			Singleton<GlobalItemManager>.Instance.SetMaxItemId(maxItemId);
		}
		catch (Exception e)
		{
			Debug.LogError(string.Format("Loading item definitions failed\n{0}\n{1}", e.Message, e.StackTrace));
			if (e.InnerException != null)
				Debug.LogError(e.InnerException.Message + " " + e.StackTrace);
            GameManager.ForceQuit();
        }
		try
		{
			LoadPlayers(loadStream, identifierMap);
		}
		catch (Exception e)
		{
			Debug.LogError(string.Format("Loading player saves failed\n{0}\n{1}", e.Message, e.StackTrace));
			if (e.InnerException != null)
				Debug.LogError(e.InnerException.Message + " " + e.StackTrace);
            GameManager.ForceQuit();
        }
        try
		{
			LoadWorld(loadStream, SerializationUtilities.GetSavePath() + filename, CurrentlyLoadedSavegameVersion);
		}
		catch (Exception e)
		{
			Debug.LogError(string.Format("Loading world failed\n{0}\n{1}", e.Message, e.StackTrace));
			if (e.InnerException != null)
				Debug.LogError(e.InnerException.Message);
            GameManager.ForceQuit();
        }
        try
        {
            if (Singleton<GameManager>.Instance.CheckGameMode() && Singleton<GameManager>.Instance.GameMode != null)
            {
                try
                {
                    Singleton<GameManager>.Instance.GameMode.ReadFromSave(loadStream);
                }
                catch (Exception e)
                {
                    Debug.LogError("Failed to load game mode data, possibly incomplete file. Ignoring");
                    Debug.LogException(e);
                }
            }
            else
            {
                Debug.LogError("Failed to load GameMode state as we could not find a valid GameMode object to write the stream into!");
            }
        }
		catch (Exception e)
		{
			Debug.LogError(string.Format("Loading GameMode state failed\n{0}\n{1}", e.Message, e.StackTrace));
			if (e.InnerException != null)
				Debug.LogError(e.InnerException.Message);
            GameManager.ForceQuit();
        }
		Debug.Log(string.Format("World Load Complete: {0} Players, {1} Items, {2} Constructions. Created: {3} NextWipe: {4}", _playerIdentitiesCount, _itemDefCount, _constructionsCount, DateTimeX.FromUTCInt(CurrentSaveCreationTimestamp), DateTimeX.FromUTCInt(CurrentSaveCreationTimestamp + Singleton<GameManager>.Instance.ServerConfig.WipeInterval)));
		IsLoading = false;
	}
	private void LoadPlayers(BitStream loadStream, Dictionary<CSteamID, PlayerIdentity> identifierMap)
	{
		var playerCount = loadStream.ReadInt32();
		for (int i = 0; i < playerCount; i++)
		{
			var steamId = loadStream.ReadUInt64();
			PlayerIdentity identity = new PlayerIdentity();
			identity.SteamId = new CSteamID(steamId);
			identity.Name = loadStream.ReadString();
			identity.StarterBaseCount = loadStream.ReadUInt16();
			// These flags mirror the writer: a false flag means the field was null when saved.
			if (loadStream.ReadBoolean())
			{
				identity.PlayerStateByes = loadStream.ReadBytes();
			}
            else
                identity.PlayerStateByes = null;
            if (loadStream.ReadBoolean())
            {
                identity.Customisation = new PlayerMeshSetup();
                identity.Customisation.ReadFromStream(loadStream);
            }
            else
                identity.Customisation = null;
			// A player already connected under this SteamID is disconnected so they reconnect
			// against the loaded identity.
			var networkPlayer = Singleton<GameManager>.Instance.GetNetworkPlayerBySteamId(identity.SteamId);
			if (networkPlayer != null)
			{
				StartCoroutine(Singleton<GameManager>.Instance.DisconnectPlayerSync(networkPlayer.Value, "Server loading savegame, please reconnect"));
			}
			identifierMap[identity.SteamId] = identity;
            Singleton<GameManager>.Instance.OverwriteIdentity(identity.SteamId, identity);
        }
        _playerIdentitiesCount = playerCount;
    }

	private void LoadWorld(BitStream loadStream, string filename, Version version)
	{
		int creationTime = loadStream.ReadInt32();
		// A stored timestamp of 0 or less is replaced with now. Wipe example: a save created at
		// 1000 with WipeInterval 600 is due once now exceeds 1600.
		CurrentSaveCreationTimestamp = creationTime <= 0 ? DateTimeX.ToUtcInt(DateTime.UtcNow) : creationTime;
		ServerConfig serverConfig = Singleton<GameManager>.Instance.ServerConfig;
		if (serverConfig.WipeInterval > 0 && CurrentSaveCreationTimestamp > 0 && DateTimeX.ToUtcInt(DateTime.UtcNow) > CurrentSaveCreationTimestamp + serverConfig.WipeInterval)
		{
			// An automatic wipe returns before any objects or structures are read.
			if (serverConfig.AutoWipe)
			{
				SerializationUtilities.DoWipe(filename);
				return;
			}
			else
				Debug.LogWarning("This server is due for a scheduled manual wipe!");
		}
		int genericCount = loadStream.ReadInt32();
		List<GameObjectSerializationContainer> containers = new List<GameObjectSerializationContainer>();
		for (int i = 0; i < genericCount; i++)
		{
			try
			{
				GameObjectSerializationContainer container = new GameObjectSerializationContainer();
				container.Guid = loadStream.ReadString();
				container.Position.Fill(loadStream.ReadVector3());
				container.Rotation.Fill(loadStream.ReadQuaternion());
				var componentCount = loadStream.ReadInt32();
				container.ComponentData = new SerializationComponentCustomData[componentCount];
				for (int j = 0; j < componentCount; j++)
				{
					container.ComponentData[j] = new SerializationComponentCustomData
					{
						ComponentType = loadStream.ReadString(),
						Data = loadStream.ReadBytes(),
					};
				}
				containers.Add(container);
			}
			catch (Exception e)
			{
				if (!ForceLoad)
					throw;
				Debug.LogError("SAVE DATA HAS BEEN LOST IN FORCED LOAD");
				Debug.LogException(e);
			}

		}
		// Sorted by LastNetworkViewId before instantiation; OrderBy keeps file order among equal
		// keys.
		containers = containers.OrderBy(x => x.LastNetworkViewId).ToList();
		for (int i = 0; i < containers.Count; i++)
		{
			var container = containers[i];
			// An object is skipped with a logged error if its position is NaN, its Guid resolves
			// to no prefab, the prefab lacks NetworkInstantiateConfig, or the spawned object lacks
			// a GameObjectSerializer.
			if (container.Position.V3.IsNan())
			{
				Debug.LogError(
					string.Format(
						"NaN detected in position of {0}, this prefab instance will not be loaded\nprobable loss of data",
						container.Guid));
				continue;
			}
			GameObject go = Singleton<RuntimeHurtDB>.Instance.GetObjectByGuid<GameObject>(container.Guid);
			if (go == null)
			{
				Debug.LogError("Failed to find saved prefab with Guid " + container.Guid);
				continue;
			}
			NetworkInstantiateConfig instantiateConfig = go.GetComponent<NetworkInstantiateConfig>();
			if (instantiateConfig == null)
			{
				Debug.LogError("No NetworkInstantiateConfig found on serialized object " + go.name);
				continue;
			}
			var newGameObject = Singleton<HNetworkManager>.Instance.NetInstantiate(instantiateConfig, container.Position.V3, container.Rotation.Q, GameManager.GetSceneTime(), ushort.MaxValue);
			GameObjectSerializer behaviour = newGameObject.GetComponent<GameObjectSerializer>();
			if (behaviour == null)
			{
				Debug.LogError("Object doesn't have a GameObjectSerializer", newGameObject);
				continue;
			}
			behaviour.LoadFromContainer(container);
		}
		genericCount = loadStream.ReadInt32();
		// One container is reused for every structure record; Reset runs before attachments are
		// added, and the filled container goes to ReadSerializationContainer before the next
		// record overwrites it.
		StructureSerializationContainer structureContainer = new StructureSerializationContainer();
		for (int i = 0; i < genericCount; i++)
		{
			try {
				structureContainer.Position.Fill(loadStream.ReadVector3());
				structureContainer.Rotation.Fill(loadStream.ReadQuaternion());
				structureContainer.LastModified = loadStream.ReadInt32();
				var attachmentCount = loadStream.ReadInt32();
				structureContainer.Reset();
				for (int j = 0; j < attachmentCount; j++)
				{
					StructureAttachment attachment = structureContainer.AddAttachment(loadStream);
					// Properties are read from the stream only for dirty attachments; the others
					// get defaults and are marked IsDefault.
					if (attachment.IsDirty)
						attachment.Properties = new AttachmentProperties(loadStream);
					else
						attachment.Properties = new AttachmentProperties();

					attachment.Properties.IsDefault = !(structureContainer.Attachments[j].IsDirty);

				}
				StructureManagerServer.ReadSerializationContainer(structureContainer, version);
			}
            catch (Exception e)
            {
				if (!ForceLoad)
					throw;
				Debug.LogError("SAVE DATA HAS BEEN LOST IN FORCED LOAD");
				Debug.LogException(e);
			}
		}
		// Every structure manager leaves batch mode once all structure records have been applied.
		var structureEnum = RefTrackedBehavior<StructureManager>.GetEnumerator();
		while (structureEnum.MoveNext())
		{
			var manager = structureEnum.Current.Value;
			manager.EndBatchMode();
		}
		// genericCount now holds the structure record count from the file, so the log counts
		// records skipped in a forced load too.
		_constructionsCount = genericCount;
	}

	#endregion
	/// <summary>
	/// Stops only the main-thread gathering routine; once the routine has handed off through
	/// _pendingSave it has already cleared _currentSaveCoroutine, and the background write
	/// proceeds.
	/// </summary>
	public void CancelCurrentSave()
	{
		if (_currentSaveCoroutine != null)
		{
			StopCoroutine(_currentSaveCoroutine);
			_currentSaveCoroutine = null;
			_isSaving = false;
			Debug.Log("Cancelled currently processing save.");
		}
		else
			Debug.Log("Attempted to cancel save but there didn't seem to be one in progress.");
	}
}
