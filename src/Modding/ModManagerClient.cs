/*
 * Client-side mod manager that receives the server's dependency list over an RPC, turns each entry
 * into a container and loads them later. ReadDependencies only records containers: inbuilt mods go
 * into a local list and workshop mods go into the shared queue. LoadDependencies must then run as
 * a coroutine. It loads the shared environment when requested, then each inbuilt mod one per
 * frame, and then hands over to LoadQueuedMods. Workshop downloads go through the
 * DownloadWorkshopItem override, which polls a Steam UGC request and reports progress through the
 * given download state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using uLink;
using UnityEngine;
using Object = System.Object;

namespace Modding
{
    public class ModManagerClient : ModManagerCommon<ModManagerClient>
    {
        /// <summary>
        /// Inbuilt mods listed by the server, waiting for LoadDependencies; once loaded they are
        /// also in the base Mods list.
        /// </summary>
        private readonly List<IModContainer> _concreteMods = new List<IModContainer>();

        private bool UsesSharedAssets;

        public static Action<AssetBundle> OnModLoaded;

        /// <summary>
        /// Clears only the client-side list and flag; the base Mods list and queue are emptied by
        /// ClearDependencies.
        /// </summary>
        public void Reset()
        {
            _concreteMods.Clear();
            UsesSharedAssets = false;
        }

        [uLink.RPC]
        public void ReadDependencies(uLink.BitStream stream)
        {
            if (uLink.Network.isServer)
            {
                Debug.LogError("This should never be called on the server!");
                return;
            }

            if (Mods.Count > 0 || QueuedMods.Count > 0 || _concreteMods.Count > 0)
            {
                Debug.LogError("Mods already loaded somehow, something has gone wrong. Please restart.");
            }

            // The wire carries the inverse flag, so a false bit means the shared environment must
            // be loaded.
            UsesSharedAssets = !stream.ReadBoolean();

            // Fields are read in a fixed order that must match what the server writes: a flag, a
            // count, then per entry a protected flag followed by either a string id and a 16-bit
            // value, or a 64-bit workshop id and a 16-bit build number.
            var dependencyCount = stream.ReadInt32();

            for (var i = 0; i < dependencyCount; i++)
            {
                var isProtected = stream.ReadBoolean();

                if (isProtected)
                {
                    var protectedModId = stream.ReadString();
                    // The 16-bit value sent for inbuilt mods is read only to keep the stream
                    // position right and is not used.
                    stream.ReadUInt16();

                    // The id becomes part of a file path, so it must be a single plain file name;
                    // on rejection the client disconnects and stops reading, keeping any entries
                    // already added.
                    if (!IsPlainModId(protectedModId))
                    {
                        Debug.LogError($"Invalid inbuilt mod id received: {protectedModId}");
                        GameManager.Instance.Disconnect();
                        return;
                    }

                    // OnModLoaded is read at this moment, so a handler assigned to it later is not
                    // attached to this container.
                    _concreteMods.Add(new ConcreteModContainer(ModUtilities.GetModPath(protectedModId))
                        .AddOnLoadDelegate(UnpackAssetBundle)
                        .AddOnLoadFinishedDelegate(OnModLoaded)
                        .SetDependencyName(protectedModId));
                }
                else
                {
                    var workshopId = stream.ReadUInt64();
                    var buildNumber = stream.ReadUInt16();
                    // Workshop mods are only queued here; LoadQueuedMods downloads and loads them
                    // later.
                    AddWorkshopMod(new WorkshopModContainer(workshopId)
                        .AddOnLoadDelegate(UnpackAssetBundle)
                        .SetExpectedBuildNumber(buildNumber));
                }
            }

            Debug.Log($"Read {dependencyCount} dependencies");
        }

        /// <summary>
        /// Accepts an id only if it is non-empty, is not . or .., and has no path separator or
        /// invalid file-name character; for example "foo/bar" and ".." are both rejected.
        /// </summary>
        private static bool IsPlainModId(string modId)
        {
            return !string.IsNullOrEmpty(modId)
                && modId != "." && modId != ".."
                && modId.IndexOfAny(new[] { '/', '\\' }) < 0
                && modId.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) < 0;
        }

        public IEnumerator LoadDependencies()
        {
            if (uLink.Network.isServer)
            {
                Debug.LogError("This should never be called on the server!");
                yield break;
            }
            
            LevelLoadingText.LoadingText = LocalizationUtilities.TryTranslation("UI/NetworkMessages/Loading Shared Environment");
            LevelLoadingText.LoadingProgress = 0.05f;
            yield return null;
            if (UsesSharedAssets)
            {
                yield return StartCoroutine(LoadSharedEnvironment());
                yield return null;
            }

            for (int modIndex = 0; modIndex < _concreteMods.Count; modIndex++)
            {
                var mod = _concreteMods[modIndex];

                LevelLoadingText.LoadingText =
                    LocalizationUtilities.TryTranslation("UI/NetworkMessages/Loading Inbuilt Mod").SafeFormat(mod.GetDependancyName());
                // Progress covers inbuilt and queued mods together; with 2 inbuilt and 3 queued,
                // the second inbuilt mod shows 1/5 = 0.2 before LoadQueuedMods takes over the bar.
                LevelLoadingText.LoadingProgress = (float)modIndex / (_concreteMods.Count + QueuedMods.Count);
                yield return null;
                // Inbuilt mods load synchronously, so the yield above is what lets the loading
                // text draw before each one.
                LoadConcreteMod(mod);
            }

            yield return StartCoroutine(LoadQueuedMods());
        }

        protected override IEnumerator DownloadWorkshopItem(ulong itemId, WorkshopDownloadState state)
        {
            if (state == null)
            {
                Debug.LogError("Need to pass state to GetWorkshopItem!");
                yield break;
            }

            var startingDownloadTime = Time.time;

            var downloadRequest = new SteamUGCDownloadRequest(itemId, false);
            // Polls every 0.2 seconds, copying progress and status into state, which the progress
            // text and fraction read while the state is registered as in progress.
            while (!downloadRequest.HasCompleted())
            {
                downloadRequest.RefreshProgress();
                state.LoadingProgress = downloadRequest.GetProgress();
                state.LoadingText = downloadRequest.StatusString;
                yield return new WaitForSeconds(0.2f);

                // Once Timeout seconds have passed since the start, the pending connection is
                // cancelled and the mods-failed prompt is shown.
                if (Time.time > startingDownloadTime + Timeout)
                {
                    GameManager.Instance.CancelConnect();
                    PromptPanel.Instance.ModsFailed();
                }
            }

            if (downloadRequest.State == SteamUGCDownloadRequest.EDownloadRequestState.Failed)
            {
                state.Success = false;
                state.ErrorText = "Failed to download";
                yield break;
            }

            // The expected file is InstallFolder, a separator, then itemId.platform.mod; for item
            // 42 it ends in 42.<platform>.mod, and a completed download without that file counts
            // as a failure.
            var pathToMod = $"{downloadRequest.InstallFolder}{System.IO.Path.DirectorySeparatorChar}{itemId}.{ModUtilities.GetPlatformString()}.mod";
            if (!System.IO.File.Exists(pathToMod))
            {
                state.ErrorText = "File missing from depot, expected " + pathToMod;
                state.Success = false;
                yield break;
            }

            state.ErrorText = null;
            // On success the caller loads the bundle from this path.
            state.Path = pathToMod;
            state.Success = true;
        }

        public void RequestServerSync()
        {
            // Asks the server to run its SyncDependencies RPC.
            RPC("SyncDependencies", uLink.RPCMode.Server);
        }
    }
}
