/*
 * Object tracked by uid, with cached and grid positions, an owner, tags and a settable
 * position-changed callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[SDKScript]
public interface ITrackedObject
{
	EntityReferenceCache ReferenceCache { get; }

	ITrackedObject Owner { get; }

	Action<ITrackedObject> PositionChanged { get; set; }

	int GetUID();

	Vector3 GetCachedPosition();

	GridPos GetGridPosition();

	GameObject GetGameObject();

	void ResetUID();

	List<ETrackedObject> GetTags();
}
