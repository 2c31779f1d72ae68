/*
 * Server-side mod management. LoadDependancies loads the shared environment unless it is ignored,
 * then the mods listed in the default dependency file, then the queued mods. WriteToStream and
 * SaveDependenciesLoaded are a matched pair with the same layout. The layout is a bool for
 * ignoring the shared environment and an Int32 count. Each entry then has a bool kind flag, the
 * dependency ID (a string for concrete mods, a UInt64 for workshop mods) and a UInt16 build
 * number. DownloadWorkshopItem polls a Steam game server download and reports through a
 * WorkshopDownloadState.
 */
using System;
using System.Collections;
using System.IO;
using uLink;
using UnityEngine;

namespace Modding
{
    public class ModManagerServer : ModManagerCommon<ModManagerServer>
    {
        public IEnumerator LoadDependancies()
        {
            // The shared environment coroutine finishes before any default or queued mod is
            // loaded.
            if (!IgnoreSharedEnvironment)
                yield return StartCoroutine(LoadSharedEnvironment());
            else
                UnityEngine.Debug.Log("Skipping shared environmnet");

            LoadDefaultDependencies();

            // Load all the mods we queued
            yield return StartCoroutine(LoadQueuedMods());
        }

        private void LoadDefaultDependencies()
        {
            // The list lives at "<shared_bundles>/defaultdependencies", one mod name per line.
            var defaultDependencyPath = string.Format("{0}/defaultdependencies", ModUtilities.GetSharedBundlePath());
            // A missing file logs an error and loads no defaults, but LoadDependancies still goes
            // on to the queued mods.
            if (!File.Exists(defaultDependencyPath))
            {
                UnityEngine.Debug.LogError("Default dependencies config didn't exist at " + defaultDependencyPath);
                return;
            }

            var dependencies = File.ReadAllLines(defaultDependencyPath);

            for (var i = 0; i < dependencies.Length; i++)
            {
                // Lines starting with "//" are comments; each other line is a mod name, e.g.
                // "baseart" resolves through GetModPath to ".../mods/baseart.win64.mod".
                if (dependencies[i].StartsWith("//"))
                {
                    continue;
                }

                // The line is stored as the dependency name, which is what IsModLoaded(string,
                // ...) later matches against; UnpackAssetBundle runs when the bundle loads.
                LoadConcreteMod(new ConcreteModContainer(ModUtilities.GetModPath(dependencies[i])).AddOnLoadDelegate(UnpackAssetBundle).SetDependencyName(dependencies[i]));
            }
        }

        public void WriteToStream(uLink.BitStream stream)
        {
            stream.WriteBoolean(IgnoreSharedEnvironment);

            // The count must be written before the entries, and must equal the entries actually
            // written, because the reader loops exactly modCount times. That is why this pass
            // skips the same shared-environment mods as the next one.
            int modCount = 0;
            // Count the number of current mods that are actual mods
            for (int i = 0; i < Mods.Count; i++)
            {

                if (Mods[i].IsSharedEnvironment())
                {
                    continue;
                }

                modCount++;
            }

            stream.WriteInt32(modCount);

            for (int i = 0; i < Mods.Count; i++)
            {
                var c = Mods[i];

                // Do not send shared environment mods to the clients, they will load this on their own.
                if (c.IsSharedEnvironment())
                {
                    continue;
                }

                // Despite the variable name, true marks a ConcreteModContainer, whose ID the
                // reader reads as a string; false makes the reader expect a UInt64 workshop ID.
                var wasWorkshop = c is ConcreteModContainer;

                stream.WriteBoolean(wasWorkshop);

                c.WriteDependencyID(stream);
                // Written after the ID so the reader can take both in the same order.
                stream.WriteUInt16(c.GetBuildNumber());
            }
        }

        /// <returns>If attempting to load all dependancies succeded</returns>
        public bool SaveDependenciesLoaded(uLink.BitStream stream)
        {
            // Reads fields in exactly the order WriteToStream wrote them, and overwrites the local
            // IgnoreSharedEnvironment with the saved value.
            IgnoreSharedEnvironment = stream.ReadBoolean();

            int modCount = stream.ReadInt32();

            for (int i = 0; i < modCount; i++)
            {
                if (stream.ReadBoolean())
                {
                    var concreteName = stream.ReadString();
                    // The string is read before the argument's ReadUInt16, keeping the
                    // name-then-build order of the stream.
                    if (!IsModLoaded(concreteName, stream.ReadUInt16()))
                    {
                        // Fail immediately
                        return false;
                    }
                }
                else
                {
                    // Workshop entries carry a UInt64 ID followed by the build number.
                    var workshopID = stream.ReadUInt64();
                    if (!IsModLoaded(workshopID, stream.ReadUInt16()))
                    {
                        // Fail immediately
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Passes when a concrete container has the same dependency name and a build at least as
        /// new as required; e.g. required 5 with loaded 7 passes, with loaded 4 fails.
        /// </summary>
        private bool IsModLoaded(string concreteName, ushort buildNumber)
        {
            for (int i = 0; i < Mods.Count; i++)
            {
                var container = Mods[i] as ConcreteModContainer;
                if (container == null)
                {
                    continue;
                }

                if (container.DependencyName == concreteName && container.GetBuildNumber() >= buildNumber)
                {
                    return true;
                }
            }

            UnityEngine.Debug.LogError($"Mod not found: {concreteName} ({buildNumber})");
            // With GameSerializer.ForceLoad set, a miss is logged and treated as found.
            if (GameSerializer.ForceLoad)
            {
                UnityEngine.Debug.LogWarning("CAUTION. Forcing load despite missing mod. THIS MIGHT BREAK YOUR SAVE.");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same rule as the name overload, applied to workshop containers and matched by ID.
        /// </summary>
        private bool IsModLoaded(ulong workshopID, ushort buildNumber)
        {
            for (int i = 0; i < Mods.Count; i++)
            {
                var container = Mods[i] as WorkshopModContainer;
                if (container == null)
                {
                    continue;
                }

                if (container.WorkshopID == workshopID && container.GetBuildNumber() >= buildNumber)
                {
                    return true;
                }
            }

            UnityEngine.Debug.LogError($"Mod not found: {workshopID} ({buildNumber})");
            if (GameSerializer.ForceLoad)
            {
                UnityEngine.Debug.LogWarning("CAUTION. Forcing load despite missing mod. THIS MIGHT BREAK YOUR SAVE.");
                return true;
            }

            return false;
        }

        protected override IEnumerator DownloadWorkshopItem(ulong itemId, WorkshopDownloadState state)
        {
            UnityEngine.Debug.Log("Starting download of workshop mod " + itemId);
            // Without a state object there is no way to report back, so the download is not
            // started.
            if (state == null)
            {
                UnityEngine.Debug.LogError("Need to pass state to GetWorkshopItem!");
                yield break;
            }

            var startingDownloadTime = Time.time;

            SteamGameServerUGCDownloadRequestServer downloadRequest = new SteamGameServerUGCDownloadRequestServer(itemId, false);

            // Polls about once a second, copying progress and status text into state for the
            // caller to display.
            while (!downloadRequest.HasCompleted())
            {
                downloadRequest.RefreshProgress();

                state.LoadingProgress = downloadRequest.GetProgress();
                state.LoadingText = downloadRequest.StatusString;

                yield return new WaitForSeconds(1f);

                // The timeout counts game time since the download began; when exceeded, the whole
                // game is shut down through GameManager.Instance.Quit(0) rather than the item
                // being marked failed.
                if (Time.time > startingDownloadTime + Timeout)
                {
                    UnityEngine.Debug.LogError(String.Format("Downloading mod {0} timed out! Quitting...", itemId));
                    GameManager.Instance.Quit(0);
                }
            }

            // Only the Failed state ends as unsuccessful here; any other finished state goes on to
            // the file check.
            if ((downloadRequest.State == SteamGameServerUGCDownloadRequestServer.EDownloadRequestState.Failed))
            {
                state.Success = false;
                yield break;
            }

            // Format order is folder, separator, ID, platform; e.g. folder "/w", ID 123 gives
            // "/w/123.win64.mod".
            var pathToLevel = string.Format("{0}{3}{1}.{2}.mod", downloadRequest.InstallFolder, itemId, ModUtilities.GetPlatformString(), Path.DirectorySeparatorChar);
            if (!File.Exists(pathToLevel))
            {
                state.ErrorText = "File missing from depot, expected " + pathToLevel;
                state.Success = false;
                yield break;
            }

            // The caller reads Path only after Success is true.
            state.Success = true;
            state.Path = pathToLevel;
            yield break;
        }
    }
}
