/*
 * Camera framing data for item displays, with overrides per render aspect. GetMinDist reduces
 * bounds extents to one size according to the zoom parameters. Zoom turns that size into a camera
 * distance using the field of view. GetDataForAspect picks the pose data for an aspect.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu( menuName = "Items/Item Display/Item Pose" )]
[SDKScript( Full = true )]
[HurtDBPublish]
public class ItemPose : HurtDataBaseScriptableObject, IProxyResolutionCallback
{
	public List<AspectPosePair> Aspects = new List<AspectPosePair>();
	public ItemPoseData Data = new ItemPoseData();

	[Serializable]
	public struct AspectPosePair
	{
		public Coord Aspect;
		public ItemPose Pose;
	}

	public static void Zoom( Camera camera, Bounds bounds, ItemPoseData.ZoomParameters parameters )
	{
		float dist = GetMinDist( bounds, parameters, camera.aspect ) * parameters.FinalCoefficient;
		// Distance is size divided by the sine of half the field of view; with a 60 degree FoV and
		// a size of 1, the camera sits 2 units from the center.
		float camDist = dist / Mathf.Sin( ( camera.fieldOfView / 2f ) * Mathf.Deg2Rad );

		camera.transform.position = bounds.center - ( camera.transform.forward * camDist );
		// Only ever raises the far clip plane, to beyond the far side of the bounds.
		camera.farClipPlane = Mathf.Max( camDist + dist + 1f, camera.farClipPlane );
	}

	private static float GetMinDist( Bounds bounds, ItemPoseData.ZoomParameters zoomParams, float aspect )
	{
		if( !zoomParams.UseAspect )
		{
			aspect = 1f;
		}

		var invAspect = 1 / aspect;
		// X is divided by the aspect and y multiplied by it; at aspect 2, extents (1, 1, 1) become
		// (0.5, 2, 1).
		Vector3 compareExtents = new Vector3( bounds.extents.x / aspect, bounds.extents.y / invAspect, bounds.extents.z );

		switch( zoomParams.Mode )
		{
			case ItemPoseData.ZoomParameters.ZoomMode.Magnitude:
				var val = new Vector3(
					zoomParams.X ? compareExtents.x : 0,
					zoomParams.Y ? compareExtents.y : 0,
					zoomParams.Z ? compareExtents.z : 0 );
				return val.magnitude;
			case ItemPoseData.ZoomParameters.ZoomMode.Max:
				if( zoomParams.X && zoomParams.Y && zoomParams.Z )
				{
					return compareExtents.Max();
				}
				if( zoomParams.X && zoomParams.Y )
				{
					return compareExtents.xy().Max();
				}
				if( zoomParams.X && zoomParams.Z )
				{
					return compareExtents.xz().Max();
				}
				if( zoomParams.Y && zoomParams.Z )
				{
					return compareExtents.yz().Max();
				}
				break;
			case ItemPoseData.ZoomParameters.ZoomMode.Min:
				if( zoomParams.X && zoomParams.Y && zoomParams.Z )
				{
					return compareExtents.Min();
				}
				if( zoomParams.X && zoomParams.Y )
				{
					return compareExtents.xy().Min();
				}
				if( zoomParams.X && zoomParams.Z )
				{
					return compareExtents.xz().Min();
				}
				if( zoomParams.Y && zoomParams.Z )
				{
					return compareExtents.yz().Min();
				}
				break;
		}

		// Single-axis selections land here; in Max or Min mode with no axis selected, the z extent
		// is returned.
		if( zoomParams.X )
		{
			return compareExtents.x;
		}
		if( zoomParams.Y )
		{
			return compareExtents.y;
		}
		return compareExtents.z;
	}

	/// <summary>
	/// Returns the pose data of the first exact aspect match, else this pose's own Data.
	/// </summary>
	public ItemPoseData GetDataForAspect( Coord aspect )
	{
		for( int i = 0; i < Aspects.Count; i++ )
		{
			AspectPosePair pair = Aspects[i];
			if( pair.Aspect == aspect )
			{
				return pair.Pose.Data;
			}
		}

		return Data;
	}

	public void ResolveProxyReferences()
	{
		Singleton<RuntimeHurtDB>.Instance.ResolveProxyReferencesForList( Aspects );
	}
}
