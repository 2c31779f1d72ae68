/*
 * Holds serializable settings for posing an item: a character and skeleton state, a captured
 * camera setup, mannequin attachments, zoom-to-bounds options and an optional lighting snapshot
 * override. CameraState is built from a live Camera and later written back to a Camera through
 * Apply, so position, rotation, projection and clip planes survive the round trip.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable, SDKScript(Full = true)]
public class ItemPoseData
{
	[Serializable]
	public class ZoomParameters
	{
		public enum ZoomMode
		{
			Magnitude = 0,
			Max = 1,
			Min = 2
		}
		public bool UseAspect = false;
		public bool X = true;
		public bool Y = true;
		public bool Z = true;
		public float FinalCoefficient = 1f;
		public ZoomMode Mode = ZoomMode.Magnitude;
	}
	[Serializable]
	public class CameraState
	{
		public Matrix4x4 CameraTRS;
		public bool IsOrthographic;
		public float OrthographicSize;
		public float FoV;
		public Vector2 ClippingPlanes;

		public CameraState(Camera cam)
		{
			// Scale is stored as one, and Apply writes only position and rotation from this
			// matrix, so the camera transform's scale is never captured or reset.
			CameraTRS = Matrix4x4.TRS(cam.transform.position, cam.transform.rotation, Vector3.one);
			IsOrthographic = cam.orthographic;
			OrthographicSize = cam.orthographicSize;
			FoV = cam.fieldOfView;
			// x holds the near plane and y the far plane, in the order Apply reads them back.
			ClippingPlanes = new Vector2(cam.nearClipPlane, cam.farClipPlane);
		}
		
		public void Apply(Camera cam)
		{
			cam.transform.position = CameraTRS.GetPosition();
			cam.transform.rotation = CameraTRS.GetRotation();
			cam.orthographic = IsOrthographic;
			cam.orthographicSize = OrthographicSize;
			cam.fieldOfView = FoV;
			cam.nearClipPlane = ClippingPlanes.x;
			cam.farClipPlane = ClippingPlanes.y;
		}
	}
	public Character Character;
	public SkeletonState SkeletonState;
	public CameraState CamState;
	public List<MeshAttachmentConfigGroup> MannequinAttachments = new List<MeshAttachmentConfigGroup>();
	public bool ZoomToBounds;
	public ZoomParameters ZoomParams = new ZoomParameters();
	public ItemPoseLightingSnapshot LightingSnapshotOverride;
}
