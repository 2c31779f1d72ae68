/*
 * Keeps live copies of a prefab's KeepObjectsIntact objects for each attachment of a structure.
 * When an attachment is added, each listed object is cloned under this holder at the source
 * object's current world pose and tagged with a link to its AttachmentData. On removal or net
 * destroy the clones are destroyed. The other component calls do nothing, and the render cost is
 * zero.
 */
using System.Collections.Generic;
using UnityEngine;

public class StructureIntactGameObjectHolder : HurtMonoBehavior, IStructureComponent
{
	private readonly Dictionary<AttachmentData, List<GameObject>> _attachmentGameObjectMapping;

	private StructureIntactGameObjectHolder()
	{
		_attachmentGameObjectMapping = new Dictionary<AttachmentData, List<GameObject>>();
	}

	public void InvalidateStructureProperties (AttachmentData dirtyAttachmentData)
	{
	}

	public void SetBatchMode(bool isBatchMode)
	{
	}

	public uint GetRenderCost ()
	{
		return 0;
	}

	public void Rebuild ()
	{
	}

	public void RemoveAttachment (AttachmentData attachmentData)
	{
		// The early return comes before the lookup, so prefabs with nothing to keep intact never
		// reach the missing-mapping error.
		if (attachmentData.Prefab.KeepObjectsIntact == null || attachmentData.Prefab.KeepObjectsIntact.Length == 0)
		{
			return;
		}

		List<GameObject> intactGameObjects;

		if (!_attachmentGameObjectMapping.TryGetValue(attachmentData, out intactGameObjects))
		{
			Debug.LogError("Failed to removed attachment");
			return;
		}

		for (int i = 0; i < intactGameObjects.Count; i++)
		{
			GameObject intactGameObject = intactGameObjects[i];
			Destroy(intactGameObject);
		}

		_attachmentGameObjectMapping.Remove(attachmentData);
	}

	public void AttachAttachment (AttachmentData attachmentData, StaticConstructionAttachment constructionAttachment)
	{
		if (attachmentData.Prefab.KeepObjectsIntact == null || attachmentData.Prefab.KeepObjectsIntact.Length == 0)
		{
			return;
		}
		
		GameObject[] intactObjects = attachmentData.Prefab.KeepObjectsIntact;

		// A duplicate is only logged: the new list replaces the stored one at the end of the
		// method.
		if (_attachmentGameObjectMapping.ContainsKey(attachmentData))
		{
			Debug.LogError("Attachment Object Intact Mapping already contained AttachmentData!");
		}

		List<GameObject> intactInstances = new List<GameObject>();

		for (int i = 0; i < intactObjects.Length; i++)
		{
			GameObject intactObject = intactObjects[i];

			var instantiatedIntactObject = Instantiate(intactObject);
			instantiatedIntactObject.transform.parent = transform;
			// The pose is copied in world space after parenting. The structure manager places the
			// working instance at its final pose before calling components, so each clone lands
			// where the attachment was built.
			instantiatedIntactObject.transform.position = intactObject.transform.position;
			instantiatedIntactObject.transform.rotation = intactObject.transform.rotation;

			intactInstances.Add(instantiatedIntactObject);


			// The link lets code that holds a clone find the attachment it belongs to.
			var renderProxy = instantiatedIntactObject.AddComponent<IntactGameObjectStructureLink>();
			renderProxy.AttachmentData = attachmentData;
		}

		_attachmentGameObjectMapping[attachmentData] = intactInstances;
	}

	public void OnNetDestroy()
	{
		foreach (var instance in _attachmentGameObjectMapping)
		{
			for (int i = 0; i < instance.Value.Count; i++)
			{
				var attachedObject = instance.Value[i];

				// Entries already destroyed compare equal to null under Unity and are skipped. The
				// dictionary itself is left unchanged.
				if (attachedObject != null)
				{
					Destroy(attachedObject);
				}
			}
		}
	}
}
