using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Asset holding the default attachments, grouped at runtime by mesh type and by binding bone
/// index.
/// </summary>
[CreateAssetMenu(fileName = "MeshAttachmentDefaults", menuName = "MeshAttachments/Defaults")]
[SDKScript(Full = true)]
public class MeshAttachmentDefaults : ScriptableObject
{
    public DefaultAttachmentConfig[] Defaults;
    public BoneBasedDefault[] BoneBasedDefaults;

    private RuntimeData _runtimeData; //This is the runtime dictionary that is built from the defaults above
    private RuntimeBoneDefaults _runtimeBoneDefaults; //This is the runtime dictionary that is built from the defaults above


    /// <summary>
    /// Built lazily on first call and then cached, so edits to Defaults after that first call are
    /// not seen until the asset is reloaded.
    /// </summary>
    public RuntimeData GetRuntimeData()
    {
        //If the data is null, then we need to build the dictionary
        if (_runtimeData == null)
        {
            _runtimeData = new RuntimeData(new EDefaultMeshTypesComparer());
            for (int i = 0; i < Defaults.Length; i++)
            {
                //Determine if we have an entry in the dictionary for this type
                List<SkinnedMeshAttachmentConfiguration> list;
                // Several entries may share a Type; they are appended in array order, so
                // duplicates are kept rather than replaced.
                if (!_runtimeData.TryGetValue(Defaults[i].Type, out list))
                {
                    //If we don't have an entry, then we need to create one
                    list = new List<SkinnedMeshAttachmentConfiguration>();
                    _runtimeData.Add(Defaults[i].Type, list);
                }

                //Add the configuration to the list
                list.Add(Defaults[i].Config);
            }
        }

        return _runtimeData;
    }


    /// <summary>
    /// Same lazy build as GetRuntimeData, keyed by BindingBoneIndex; entries left at -1 all group
    /// under key -1.
    /// </summary>
    public RuntimeBoneDefaults GetRuntimeBoneDefaults()
    {
        if (_runtimeBoneDefaults == null)
        {
            _runtimeBoneDefaults = new RuntimeBoneDefaults();

            for (int i = 0; i < BoneBasedDefaults.Length; i++)
            {
                List<BoneBasedDefault> list;
                if (!_runtimeBoneDefaults.TryGetValue(BoneBasedDefaults[i].BindingBoneIndex, out list))
                {
                    list = new List<BoneBasedDefault>();
                    _runtimeBoneDefaults.Add(BoneBasedDefaults[i].BindingBoneIndex, list);
                }

                list.Add(BoneBasedDefaults[i]);
            }
        }

        return _runtimeBoneDefaults;
    }


    /// <summary>
    /// A runtime dictionary of the attachments that aren't meant to be cleared at all
    /// </summary>
    public class RuntimeData : Dictionary<EDefaultMeshTypes, List<SkinnedMeshAttachmentConfiguration>>
    {
        public RuntimeData(IEqualityComparer<EDefaultMeshTypes> eDefaultMeshTypesComparer = null) : base(eDefaultMeshTypesComparer)
        { }
        public RuntimeData(RuntimeData runtimeData) : base(runtimeData)
        { }
        /// <summary>
        /// Hides Dictionary.Clear so callers holding the cached instance cannot empty it; a call
        /// through a base Dictionary reference still clears.
        /// </summary>
        public new void Clear()
        {
            throw new System.Exception("Don't Clear Me!"); 
        }
    }

    public class RuntimeBoneDefaults : Dictionary<int, List<BoneBasedDefault>>
    {
        public new void Clear()
        {
            throw new System.Exception("Don't Clear Me!");
        }
    }


    [System.Serializable]
    public class DefaultAttachmentConfig
    {
        public EDefaultMeshTypes Type;
        public SkinnedMeshAttachmentConfiguration Config;
    }

    [System.Serializable]
    public class BoneBasedDefault
    {
        public SkinnedMeshAttachmentConfiguration Config;

        /// <summary>
        /// -1 is the unset default for both indices.
        /// </summary>
        public int BindingBoneIndex = -1;
        public int AttachBoneIndex = -1;
    }
}
