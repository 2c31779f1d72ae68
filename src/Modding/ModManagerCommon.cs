/*
 * Shared base for mod managers. It keeps a list of every container added and a queue of workshop
 * mods still to fetch. LoadSharedEnvironment and LoadConcreteMod load bundles synchronously.
 * LoadQueuedMods works through the queue one mod at a time, each via AddWorkshopModAsync, which
 * downloads through the subclass's DownloadWorkshopItem and then loads the bundle. Download states
 * sit in a set while they are active, so the progress text and fraction can be built from them.
 * ClearDependencies unloads everything on game reset or destruction, and a flag keeps it from
 * running twice before the next queued load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine;

namespace Modding
{
    public abstract class ModManagerCommon<T> : Singleton<T> where T : ModManagerCommon<T>
    {
        /// <summary>
        /// Seconds a workshop download may run before the client abandons the connection; checked
        /// by the download polling.
        /// </summary>
        protected const float Timeout = 300f;

        public static bool IgnoreSharedEnvironment = false;
        public static Action<AssetBundle> OnAssetBundleUnpacked;
        
        /// <summary>
        /// Every container that has started loading, including ones that failed in LoadConcreteMod,
        /// so ClearDependencies can unload them all.
        /// </summary>
        protected List<IModContainer> Mods;
        protected Queue<WorkshopModContainer> QueuedMods;
        /// <summary>
        /// Download states are in this set only while their download runs; progress averages over
        /// it.
        /// </summary>
        private HashSet<WorkshopDownloadState> _inProgressDownloads;

        private StringBuilder _downloadProgressStringBuilder;
        
        /// <summary>
        /// Set after a full unload and cleared when LoadQueuedMods starts, so repeated reset and
        /// destroy calls unload only once.
        /// </summary>
        private bool _isUnloaded;

        protected ModManagerCommon()
        {
            Mods = new List<IModContainer>();
            QueuedMods = new Queue<WorkshopModContainer>();
            _inProgressDownloads = new HashSet<WorkshopDownloadState>();
            _downloadProgressStringBuilder = new StringBuilder();
        }

        public override void Awake()
        {
            base.Awake();
            // Unloading is tied to game reset; OnDestroy removes this handler again.
            GameManager.Instance.OnGameReset += ClearDependencies;
        }

        public virtual bool IsLoading()
        {
            // Queued mods count as loading even before their coroutine has started.
            if (QueuedMods.Count > 0)
            {
                return true;
            }

            for (int i = 0; i < Mods.Count; i++)
            {
                if (Mods[i].IsLoading)
                {
                    return true;
                }
            }

            return false;
        }

        public IEnumerator LoadQueuedMods()
        {
            _isUnloaded = false;

            // queueSize is fixed at the start, so each mod gets an equal slice of the bar: with 4
            // mods, the second one at 50% download shows 1/4 + 0.5/4 = 0.375.
            var queueSize = QueuedMods.Count;
            var position = 0;

            while (QueuedMods.Count > 0)
            {
                var mod = QueuedMods.Dequeue();
                // The inner loop waits for this mod to stop loading before the next one is
                // dequeued, so downloads never overlap.
                StartCoroutine(AddWorkshopModAsync(mod));
                while (mod.IsLoading)
                {
                    LevelLoadingText.LoadingProgress = ((float) position / queueSize) + (GetTotalLoadProgress() / queueSize);
                    LevelLoadingText.LoadingText = GetLoadProgressString();
                    yield return new WaitForSeconds(0.1f);
                }

                ++position;
            }
            
            OnAllModsLoaded();
        }

        protected virtual void OnAllModsLoaded()
        {
            RuntimeScriptableSingleton<CoreProjectHurtDBCache>.Instance.ProjectEmbedded.RegisterInDB();
        }

        public IEnumerator LoadSharedEnvironment()
        {
            if (IgnoreSharedEnvironment)
            {
                yield break;
            }
            
            // Both shared bundle paths are fixed to the win64 bundles under the shared bundle
            // folder.
            var sharedEnvPath = $"{ModUtilities.GetSharedBundlePath()}/sharedenv/sharedenvironment.win64.bundle";
            var shaderPath = $"{ModUtilities.GetSharedBundlePath()}/sharedenv/shaderpack.win64.bundle";

            LevelLoadingText.LoadingText = LocalizationUtilities.TryTranslation("UI/NetworkMessages/Loading Shared Environment");
            LevelLoadingText.LoadingProgress = 0.05f;
            yield return null;
            LoadConcreteMod(new ConcreteModContainer(sharedEnvPath).SetSharedEnvironment(true));

            LevelLoadingText.LoadingText = LocalizationUtilities.TryTranslation("UI/NetworkMessages/Loading Shaders");
            LevelLoadingText.LoadingProgress = 0.1f;
            yield return null;
            // The shader bundle's load handler stores the bundle on GameManager and resolves asset
            // proxies, returning 0 as the handler result.
            LoadConcreteMod(new ConcreteModContainer(shaderPath).AddOnLoadDelegate(bundle =>
            {
                GameManager.Instance.ShaderBundle = bundle;
                RuntimeAssetManager.Instance.ResolveProxies();
                return 0;
            }).SetSharedEnvironment(true));
            // This relies on the handler above having run inside the synchronous Load call just
            // before.
            GameManager.Instance.ShaderBundle.LoadAllAssets();
        }

        protected void LoadConcreteMod(IModContainer container)
        {
            // Added before loading so that a container that fails still gets unloaded by
            // ClearDependencies.
            Mods.Add(container);

            var loadState = new ModLoadState();
            container.Load(loadState);

            // A failed concrete mod ends the session: a server quits and a client disconnects.
            if (loadState.Error)
            {
                Debug.LogError($"Failed to load concrete mod: {loadState.ErrorText}");
                if (uLink.Network.isServer)
                {
                    GameManager.Instance.Quit(0);
                }
                else
                {
                    GameManager.Instance.Disconnect();
                }
            }
        }

        public void AddWorkshopMod(WorkshopModContainer workshopID)
        {
            QueuedMods.Enqueue(workshopID);
        }

        IEnumerator AddWorkshopModAsync(WorkshopModContainer newItem)
        {
            // Added first so the progress count includes the mod while it downloads.
            Mods.Add(newItem);
            
            // Special mod that cannot be downloaded from steam currently
            ulong specialMod = 1622022270;
            var downloadState = new WorkshopDownloadState();
            if (newItem.WorkshopID != specialMod)
            {
                // The state is in the progress set only while the download coroutine runs.
                _inProgressDownloads.Add(downloadState);
                yield return StartCoroutine(DownloadWorkshopItem(newItem.WorkshopID, downloadState));
                _inProgressDownloads.Remove(downloadState);
                if (!downloadState.Success)
                {
                    Debug.LogError("Failed to download mod! " + downloadState.ErrorText);
                    if (uLink.Network.isServer)
                    {
                        GameManager.Instance.Quit(0);
                    }
                    else
                    {
                        GameManager.Instance.Disconnect();
                    }

                    yield break;
                }
            }
            else
            {
                Debug.Log("Loading special mod from inbuilt bundles");
            }

            Debug.Log("Downloaded workshop mod " + newItem.WorkshopID);

           var gameState = GameManager.Instance.GameState;
            // If the game has left the pending or ready state during the download, the mod is
            // dropped and unloaded instead of loaded.
            if (gameState != EGameState.ClientPending && gameState != EGameState.Ready)
            {
                Debug.LogError($"Cancelled mod load of {newItem.WorkshopID} due to invalid state {gameState}");
                Mods.Remove(newItem);
                newItem.Unload();
                yield break;
            }

            // The special id loads from the inbuilt mod path named after the id, since it has no
            // downloaded file.
            newItem.SetPath(newItem.WorkshopID != specialMod ? downloadState.Path : ModUtilities.GetModPath(specialMod.ToString()));

            var loadState = new ModLoadState();
            // Yielding the enumerator runs LoadAsync as a nested coroutine and resumes once it
            // finishes.
            yield return newItem.LoadAsync(loadState);

            if (loadState.Error)
            {
                Debug.LogError($"Failed to load mod {newItem.WorkshopID}: {loadState.ErrorText}");
                // Headless builds only drop the failed mod; other builds also disconnect, stop the
                // remaining loads and show the failure prompt when one exists.
                if (!GameManager.Instance.HeadlessBuild)
                {
                    GameManager.Instance.Disconnect();
                    StopAllCoroutines(); // will stop all async mod loads 
                    if (PromptPanel.HasInstance())
                    {
                        PromptPanel.Instance.ModsFailed();
                    }
                }

                Mods.Remove(newItem);
            }
        }

        public ushort UnpackAssetBundle(AssetBundle assetBundle)
        {
            // A bundle must hold exactly one configuration asset with a manifest, otherwise this
            // throws; ConcreteModContainer.Load catches and logs such exceptions.
            var configs = assetBundle.LoadAllAssets<HurtworldModConfiguration>();
            if (configs.Length != 1)
            {
                throw new Exception("Mod didn't contain a valid Configuration and could not be loaded!");
            }

            var config = configs[0];
            if (config.AssetManifest == null)
            {
                throw new Exception("Mod didn't contain a valid Manifest and could not be loaded!");
            }

            // Registration order: manifest assets into the DB, then custom attachment point types,
            // then the bundle's sprites.
            config.AssetManifest.RegisterInDB();

            for (int i = 0; i < config.CustomAttachmentPointTypes.Count; i++)
            {
                var attachmentPointType = config.CustomAttachmentPointTypes[i];
                AttachmentPointTypeManager.AddNewType(attachmentPointType);
            }

            var sprites = assetBundle.LoadAllAssets<Sprite>();
            // Sprites are unloaded on game reset, like the mods themselves.
            SpriteResourceLoader.AddSprites(sprites, unloadOnReset:true);
            // The build number is narrowed to ushort for the caller.
            return (ushort) config.BuildNumber;
        }

        abstract protected IEnumerator DownloadWorkshopItem(ulong itemId, WorkshopDownloadState state);

        public void ClearDependencies()
        {
            if (_isUnloaded)
            {
                return;
            }
            StopAllCoroutines(); // Make sure we can't queue more mods, or cause this method to run more than once

            // Loaded containers are unloaded before queued ones, and both collections end empty.
            for (var i = 0; i < Mods.Count; i++)
            {
                Mods[i].Unload();
            }

            Mods.Clear();

            foreach (var worksopItem in QueuedMods)
            {
                // Null queue entries are skipped.
                worksopItem?.Unload();
            }

            QueuedMods.Clear();

            _isUnloaded = true;
            
            Debug.Log("Unloaded all mods");
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            ClearDependencies();

            if (GameManager.HasInstance())
            {
                GameManager.Instance.OnGameReset -= ClearDependencies;
            }
        }

        public string GetLoadProgressString()
        {
            // The builder is reused across calls; setting Length to zero clears the previous text.
            _downloadProgressStringBuilder.Length = 0;

            int loadedMods = 0;
            for (int i = 0; i < Mods.Count; i++)
            {
                var mod = Mods[i];
                if (!mod.IsLoading)
                {
                    ++loadedMods;
                }
            }
            
            // The first line shows finished over total, where total includes queued mods: 3 added
            // with 2 finished plus 1 queued gives 2/4.
            _downloadProgressStringBuilder.AppendLine($"{loadedMods}/{Mods.Count + QueuedMods.Count}");

            foreach (var downloadProgress in _inProgressDownloads)
            {
                // Then one line per active download as a whole percentage; for example, 0.456
                // prints 45%.
                _downloadProgressStringBuilder.AppendLine($"{Mathf.Floor(downloadProgress.LoadingProgress * 100)}%");
            }

            return _downloadProgressStringBuilder.ToString();
        }

        public float GetTotalLoadProgress()
        {
            var itemCount = _inProgressDownloads.Count;
            var sum = 0f;
            foreach (var downloadProgress in _inProgressDownloads)
            {
                sum += downloadProgress.LoadingProgress;
            }

            // Averages the active downloads, so 0.2 and 0.6 give 0.4; with none active, 0/0 is NaN
            // and 1 is returned, so the current mod's slice reads as full.
            var progress = sum / itemCount;
            if (float.IsNaN(progress))
            {
                return 1;
            }

            return progress;
        }
    }
}
