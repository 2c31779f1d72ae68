/*
 * Keeps bone weights in a runtime BoneWeight array that serialization skips, and mirrors them into
 * a serializable array of plain objects. OnBeforeSerialize copies the runtime weights out.
 * OnAfterDeserialize rebuilds the runtime array from that copy and then drops the copy.
 */
using System;
using UnityEngine;

public class SkinnedMeshAttachment : MeshAttachment, ISerializationCallbackReceiver
{
    [NonSerialized]
    public BoneWeight[]  BoneWeights;

    //We break this when serialised, because it has too much nesting for Unity to serialise :(
    [SerializeField, HideInInspector]
    private BoneWeightSerializable[]  _boneWeights;



    /// <summary>
    /// Each entry's four bone indices and four weights map one to one onto BoneWeight slots 0 to 3.
    /// </summary>
    public void OnAfterDeserialize()
    {
        //Recreate the bone weights array
        BoneWeights = new BoneWeight[_boneWeights.Length];
        for (int i = 0; i < _boneWeights.Length; i++)
        {
            BoneWeights[i].boneIndex0 = _boneWeights[i].BoneIndex0;
            BoneWeights[i].boneIndex1 = _boneWeights[i].BoneIndex1;
            BoneWeights[i].boneIndex2 = _boneWeights[i].BoneIndex2;
            BoneWeights[i].boneIndex3 = _boneWeights[i].BoneIndex3;
            BoneWeights[i].weight0 = _boneWeights[i].BoneWeight0;
            BoneWeights[i].weight1 = _boneWeights[i].BoneWeight1;
            BoneWeights[i].weight2 = _boneWeights[i].BoneWeight2;
            BoneWeights[i].weight3 = _boneWeights[i].BoneWeight3;
        }

        // After this, BoneWeights is the only copy until OnBeforeSerialize builds the serialized
        // array again.
        _boneWeights = null;
    }



    public void OnBeforeSerialize()
    {
        //Convert the bone weights array into something that Unity can read
        if (BoneWeights == null)
        {
            // With no runtime weights, the serialized array is left unchanged.
            return;
        }

        //Rebuild the serializable bone weight array
        _boneWeights = new BoneWeightSerializable[BoneWeights.Length]; 
        for (int i = 0; i < BoneWeights.Length; i++)
        {
            // The array was allocated just above, so every slot starts null and this creates each
            // entry.
            if (_boneWeights[i] == null)
            {
                _boneWeights[i] = new BoneWeightSerializable();
            }

            _boneWeights[i].BoneIndex0 = BoneWeights[i].boneIndex0;
            _boneWeights[i].BoneIndex1 = BoneWeights[i].boneIndex1;
            _boneWeights[i].BoneIndex2 = BoneWeights[i].boneIndex2;
            _boneWeights[i].BoneIndex3 = BoneWeights[i].boneIndex3;

            _boneWeights[i].BoneWeight0 = BoneWeights[i].weight0;
            _boneWeights[i].BoneWeight1 = BoneWeights[i].weight1;
            _boneWeights[i].BoneWeight2 = BoneWeights[i].weight2;
            _boneWeights[i].BoneWeight3 = BoneWeights[i].weight3;

        }
    }
}
