using UnityEngine;
using System.Collections;
using System;
using uLink;
using Object = UnityEngine.Object;
using AssetBundle = UnityEngine.AssetBundle;
using AssetBundleCreateRequest = UnityEngine.AssetBundleCreateRequest;
using SerializationType = uLink.SerializationType;

namespace Modding
{
    /// <summary>
    /// Holds a mod bundle from the workshop, identified by its UInt64 ID. The caller first sets the
    /// path, an optional expected build number and load delegates through the chainable setters. It
    /// then runs LoadAsync, which loads the bundle, asks the delegates for the build number and
    /// checks it against the expected one. Synchronous Load is not supported.
    /// </summary>
    public class WorkshopModContainer : IModContainer
    {
        public WorkshopModContainer(ulong workshopID)
        {
            // IsLoading stays true until LoadAsync ends, so that Unload does not report a missing
            // bundle that simply has not loaded yet.
            IsLoading = true;
            WorkshopID = workshopID; 
        }

        public ulong WorkshopID;

        public ushort BuildNumber;

        /// <summary>
        /// Null means no build-number check is made.
        /// </summary>
        private ushort? _expectedBuildNumber;

        private string _path;

        public AssetBundle AssetBundle;

        /// <summary>
        /// Multicast delegate: with several handlers, the build number comes from the last
        /// handler's return value.
        /// </summary>
        AssetBundleEvent _onLoad;

        public void Load(ModLoadState state)
        {
            throw new NotSupportedException();
        }

        public IEnumerator LoadAsync(ModLoadState state)
        {
            Debug.Log("Loading asset bundle " + _path);
            // _path must have been set through SetPath before this runs.
            AssetBundleCreateRequest request = AssetBundle.LoadFromFileAsync(_path);
            yield return request;

            AssetBundle = request.assetBundle;
            // A failed bundle load clears IsLoading, records the error in state and stops; no
            // delegate runs.
            if (AssetBundle == null)
            {
                Debug.LogError("Failed to load mod " + _path);
                IsLoading = false;
                state.Error = true;
                state.ErrorText = "Failed to load mod @ " + _path;
                yield break;
            }

            // With no delegate, BuildNumber keeps its default and the expected-build check is
            // skipped.
            if (_onLoad != null)
            {
                LevelLoadingText.LoadingText = LocalizationUtilities.TryTranslation("UI/NetworkMessages/Loading Mod").SafeFormat(_path);
                // Waits one frame after setting the loading text, so the text can show before the
                // delegate call.
                yield return null;

                try
                {
                    BuildNumber = _onLoad(AssetBundle);
                }
                catch (Exception e)
                {
                    // A delegate exception is recorded in state rather than thrown, and the build
                    // check below still runs with the current BuildNumber.
                    state.Error = true;
                    state.ErrorText = e.Message;
                }

                // Any mismatch fails, newer or older; e.g. expected 12 and got 11 gives "Expected
                // build number 12, got 11". This is unlike the server's at-least check.
                if (_expectedBuildNumber.HasValue && BuildNumber != _expectedBuildNumber.GetValueOrDefault())
                {
                    state.ErrorText = string.Format("Expected build number {0}, got {1}", _expectedBuildNumber, BuildNumber);
                    state.Error = true;
                }


            }

            // Reached on success and after a recorded delegate error alike.
            IsLoading = false;
        }

        public void Unload()
        {
            if (AssetBundle != null)
            {
                try
                {
                    // Unload(true) also unloads the objects loaded from the bundle; any exception
                    // is logged instead of thrown.
                    AssetBundle.Unload(true);

                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            else if (!IsLoading)
            {
                // Only reported once loading has finished; during loading a null bundle is
                // expected.
                Debug.LogError("AssetBundle was null when unloading " + WorkshopID);
            }
        }

        public void WriteDependencyID(uLink.BitStream bitStream)
        {
            // Writes a UInt64, matching the workshop branch of the server's reader.
            bitStream.WriteUInt64(WorkshopID);
        }

        public bool IsSharedEnvironment()
        {
            return false;
        }


        public ushort GetBuildNumber()
        {
            return BuildNumber;
        }

        public string GetDependancyName()
        {
            return "WorkshopId: " + WorkshopID;
        }

        public bool IsLoading
        {
            get; private set;
        }

        public WorkshopModContainer AddOnLoadDelegate(AssetBundleEvent action)
        {
            // Delegates are combined, so every handler added runs on load.
            _onLoad += action;
            return this;
        }

        public void SetPath(string path)
        {
            _path = path;
        }

        public WorkshopModContainer SetExpectedBuildNumber(ushort expectedBuildNumber)
        {
            _expectedBuildNumber = expectedBuildNumber;
            return this;
        }
    }
}
