using System.Collections.Generic;
using UnityEngine;

[SDKScript(Full = true)]
[HurtDBPublish]
public class Skeleton : HurtDataBaseScriptableObject, IHurtDBYAMLDumpInManifest
{
    /// <summary>
    /// Bones must be ordered so each ParentIndex refers to an earlier bone, since parents are
    /// looked up in the list built so far.
    /// </summary>
    public Bone[] Bones;

    //These we need to bake on export to achieve culling working correctly
    [Header("Culling bounds")]
    public bool    OverrideBounds;
    public Bounds  Bounds;



    public string JsonSerialize()
    {
        string    data = JsonUtility.ToJson(this);

        return data;
    }



    public void JsonDeserialize(string stream)
    {
        JsonUtility.FromJsonOverwrite(stream, this);
    }



    /// <summary>
    /// Creates a skeleton transform hierarchy based on the skeleton data, using a supplied transform as a root, or creating one if none was supplied
    /// </summary>
    /// <returns>The root transform of the instantiated hierarchy</returns>
    public Transform InstantiateSkeleton(Transform root = null)
    {
        GameObject    go;
        // Without a supplied root a new GameObject named after the asset becomes the root.
        if (root == null)
        {
            go = new GameObject(name);
            root = go.transform;
        }

        List<Transform>    allBones = new List<Transform>();
        for (int i = 0; i < Bones.Length; i++)
        {
            GameObject    boneGO = new GameObject(Bones[i].Name);
            allBones.Add(boneGO.transform);

            //Calculate the Bone position from the Bindpose
            Matrix4x4   boneMatrix = Bones[i].Bindpose.inverse;
            boneGO.transform.position = boneMatrix.GetPosition();
            boneGO.transform.rotation = boneMatrix.GetRotation();
            // localScale receives the matrix scale while the bone is still unparented, so at that
            // point it equals world scale.
            boneGO.transform.localScale = boneMatrix.GetScale();

            //Parent the bone
            if (Bones[i].ParentIndex != -1)
            {
                boneGO.transform.SetParent(allBones[Bones[i].ParentIndex]);
            }
            else
            {
                //Parent to root
                boneGO.transform.SetParent(root);
            }
        }

        return root;
    }




    /// <summary>
    /// Creates a skeleton transform hierarchy based on the skeleton data under a newly created root
    /// </summary>
    /// <returns>The transforms of all bones, in skeleton order</returns>
    public Transform[] BuildSkeletonWithBoneRefs()
    {
        Transform root = new GameObject(name).transform;
        Transform[] outBones = new Transform[Bones.Length];


        for (int i = 0; i < Bones.Length; i++)
        {
            GameObject boneGO = new GameObject(Bones[i].Name);
            outBones[i] = boneGO.transform;

            //Calculate the Bone position from the Bindpose
            Matrix4x4 boneMatrix = Bones[i].Bindpose.inverse;
            boneGO.transform.position = boneMatrix.GetPosition();
            boneGO.transform.rotation = boneMatrix.GetRotation();
            boneGO.transform.localScale = boneMatrix.GetScale();

            //Parent the bone
            if (Bones[i].ParentIndex != -1)
            {
                boneGO.transform.SetParent(outBones[Bones[i].ParentIndex]);
            }
            else
            {
                //Parent to root
                boneGO.transform.SetParent(root);
            }
        }

        return outBones;
    }





    /// <summary>
    /// Gets the bindposes for a skeleton
    /// </summary>
    /// <returns>The array of bindposes</returns>
    public Matrix4x4[] GetBindposes()
    {
        // Index i of the result matches Bones[i], the order the skinned bone weights refer to.
        Matrix4x4[]    outArray = new Matrix4x4[Bones.Length];
        for (int i = 0; i < Bones.Length; i++)
        {
            //Awkward syntax to keep Unity Hurt JIT engine happy
            ref Matrix4x4   matrix = ref outArray[i];
            matrix = Bones[i].Bindpose;
        }
        return outArray;
    }
}
