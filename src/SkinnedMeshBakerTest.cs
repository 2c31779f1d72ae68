/*
 * Merges several skinned meshes into one skinned renderer on a child object, one source at a time.
 * Awake queues the child renderers and creates the target. Each BakeSmr call combines the target's
 * current mesh with the next source's mesh. It then grows shared bone, bind-pose, weight and
 * material lists that persist across calls, so the result keeps accumulating. BakeAll and BakeNext
 * only drain the queue in order.
 */
using System.Collections.Generic;
using UnityEngine;

public class SkinnedMeshBakerTest : HurtMonoBehavior
{
	public List<SkinnedMeshRenderer> BakeList;

	private SkinnedMeshRenderer _bakedSmr;

	private CombineInstance[] _combineInstances;

	private Mesh _meshCache;

	private List<Material> _materials;

	private List<Transform> _boneList;

	private List<Matrix4x4> _bindPoses;

	private List<BoneWeight> _boneWeights;

	private void Awake()
	{
		BakeList = new List<SkinnedMeshRenderer>(GetComponentsInChildren<SkinnedMeshRenderer>());
		// Created after the child search above, so the baked renderer never queues itself.
		_bakedSmr = new GameObject().AddComponent<SkinnedMeshRenderer>();
		_bakedSmr.name = "baked smr";
		_bakedSmr.transform.SetParent(base.transform);
		_bakedSmr.transform.localPosition = Vector3.zero;
		_bakedSmr.transform.localRotation = Quaternion.identity;
		_bakedSmr.sharedMaterials = new Material[0];
		_combineInstances = new CombineInstance[2];
		_combineInstances[0] = default(CombineInstance);
		_combineInstances[1] = default(CombineInstance);
		// This mesh is empty on the first bake, so the first combine contributes only the source
		// mesh; later bakes replace it with the previous result.
		_meshCache = new Mesh();
		_materials = new List<Material>();
		_boneList = new List<Transform>();
		_bindPoses = new List<Matrix4x4>();
		_boneWeights = new List<BoneWeight>();
	}

	[ContextMenu("Bake all")]
	public void BakeAll()
	{
		foreach (SkinnedMeshRenderer bake in BakeList)
		{
			BakeSmr(bake);
		}
		BakeList.Clear();
	}

	[ContextMenu("Bake next")]
	public void BakeNext()
	{
		if (BakeList.Count < 1)
		{
			Debug.Log("No bake jobs found, cannot call next");
			return;
		}
		BakeSmr(BakeList[0]);
		BakeList.RemoveAt(0);
	}

	public void BakeSmr(SkinnedMeshRenderer smr)
	{
		if (_bakedSmr.sharedMesh != null)
		{
			_meshCache = _bakedSmr.sharedMesh;
		}
		_combineInstances[0].mesh = _meshCache;
		_combineInstances[0].subMeshIndex = 0;
		_combineInstances[0].transform = Matrix4x4.identity;
		Mesh sharedMesh = smr.sharedMesh;
		_combineInstances[1].mesh = sharedMesh;
		_combineInstances[1].subMeshIndex = 0;
		// Maps the source's world space into this object's local space, which matches the baked
		// child sitting at identity under this transform.
		Matrix4x4 matrix4x = base.transform.worldToLocalMatrix * smr.transform.localToWorldMatrix;
		_combineInstances[1].transform = matrix4x;
		for (int i = 0; i < smr.bones.Length; i++)
		{
			if (!_boneList.Contains(smr.bones[i]))
			{
				_boneList.Add(smr.bones[i]);
				// Multiplying by the inverse keeps the bind pose consistent with vertices that
				// were moved by that same matrix.
				_bindPoses.Add(sharedMesh.bindposes[i] * matrix4x.inverse);
			}
			else
			{
				int index = _boneList.IndexOf(smr.bones[i]);
				// A bone shared with an earlier source keeps its single slot, and its bind pose is
				// overwritten with the newest source's adjusted value.
				if (sharedMesh.bindposes[i] != _bindPoses[index])
				{
					_bindPoses[index] = sharedMesh.bindposes[i] * matrix4x.inverse;
				}
			}
		}
		for (int j = 0; j < sharedMesh.boneWeights.Length; j++)
		{
			BoneWeight item = sharedMesh.boneWeights[j];
			item.boneIndex0 = _boneList.IndexOf(smr.bones[item.boneIndex0]);
			item.boneIndex1 = _boneList.IndexOf(smr.bones[item.boneIndex1]);
			item.boneIndex2 = _boneList.IndexOf(smr.bones[item.boneIndex2]);
			item.boneIndex3 = _boneList.IndexOf(smr.bones[item.boneIndex3]);
			_boneWeights.Add(item);
		}
		Mesh mesh = new Mesh();
		// Only submesh 0 of each input is used, and merging yields a single submesh, while the
		// material list below keeps growing per source.
		mesh.CombineMeshes(_combineInstances, true, true);
		_bakedSmr.sharedMesh = mesh;
		_bakedSmr.bones = _boneList.ToArray();
		mesh.bindposes = _bindPoses.ToArray();
		mesh.boneWeights = _boneWeights.ToArray();
		for (int k = 0; k < smr.sharedMaterials.Length; k++)
		{
			if (!_materials.Contains(smr.sharedMaterials[k]))
			{
				_materials.Add(smr.sharedMaterials[k]);
			}
		}
		_bakedSmr.sharedMaterials = _materials.ToArray();
		Debug.Log("Mesh Bake Finished", _bakedSmr.gameObject);
	}
}
