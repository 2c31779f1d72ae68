/*
 * Wraps one asset bundle file on disk as a mod container. The fluent Add and Set methods attach
 * callbacks, the shared-environment flag and the dependency name before Load runs. Load opens the
 * bundle synchronously, then invokes the on-load handlers and then the on-load-finished handlers,
 * logging any exception they throw. A bundle that fails to open is reported through the
 * ModLoadState it is given. IsLoading starts true and turns false only when Load finishes or
 * fails, and the manager's loading checks depend on that.
 */
using System;
using System.Collections;
using uLink;
using UnityEngine;


namespace Modding
{
    public class ConcreteModContainer : IModContainer
    {
        private bool _isSharedEnvironment;
        private AssetBundleEvent _onLoad;
        private Action<AssetBundle> _onLoadFinished;

        public AssetBundle AssetBundle;
        public string Path;
        public string DependencyName;

        public bool IsLoading { get; private set; }
        public bool Error { get; private set; }

        public ConcreteModContainer(string path)
        {
            // Starts as loading, so the container counts as pending from construction until Load
            // completes, even before Load is called.
            IsLoading = true;
            Path = path;
        }

        public void Load(ModLoadState state)
        {
            AssetBundle = AssetBundle.LoadFromFile(Path);
            // A null result means the file could not be opened as a bundle; no handler runs and
            // the caller reacts to state.Error.
            if (AssetBundle == null)
            {
                Debug.LogError("Failed to load mod " + Path);
                IsLoading = false;
                state.Error = true;
                state.ErrorText = "Failed to load mod @ " + Path;
                return;
            }

            if (_onLoad != null)
            {
                // Exceptions from on-load handlers are only logged, so the load still counts as
                // successful; with several handlers combined, one that throws stops the rest of
                // that chain.
                try
                {
                    _onLoad(AssetBundle);
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
            }

            if (_onLoadFinished != null)
            {
                try
                {
                    _onLoadFinished(AssetBundle);
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
            }

            IsLoading = false;
        }

        public IEnumerator LoadAsync(ModLoadState state)
        {
            // The whole synchronous load runs on the first step, so a caller yielding this
            // enumerator is done after one MoveNext.
            Load(state);
            yield break;
        }

        public void Unload()
        {
            if (AssetBundle != null)
            {
                // Passing true also unloads every object already loaded from the bundle, not only
                // the bundle itself.
                AssetBundle.Unload(true);
            }
            else if (!IsLoading)
            {                
                Debug.LogError("AssetBundle was null when unloading " + DependencyName);
            }
        }

        public void WriteDependencyID(uLink.BitStream bitStream)
        {
            bitStream.WriteString(DependencyName);
        }

        public bool IsSharedEnvironment()
        {
            return _isSharedEnvironment;
        }

        public ushort GetBuildNumber()
        {
            // Concrete containers carry no build number and always report 0.
            return 0;
        }

        public string GetDependancyName()
        {
            return DependencyName;
        }

        public ConcreteModContainer AddOnLoadDelegate(AssetBundleEvent action)
        {
            // Handlers accumulate in a multicast delegate; each call adds one more rather than
            // replacing.
            _onLoad += action;
            return this;
        }

        public ConcreteModContainer AddOnLoadFinishedDelegate(Action<AssetBundle> action)
        {
            _onLoadFinished += action;
            return this;
        }

        public ConcreteModContainer SetSharedEnvironment(bool isShared)
        {
            _isSharedEnvironment = isShared;
            return this;
        }

        public IModContainer SetDependencyName(string dependencyName)
        {
            DependencyName = dependencyName;
            return this;
        }
    }
}
