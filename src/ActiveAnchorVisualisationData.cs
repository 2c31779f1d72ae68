/*
 * Plain data bundle grouping an anchor's transform, structure, cell, position, attachment point,
 * mapping and visualizer object.
 */
using UnityEngine;

public struct ActiveAnchorVisualisationData
{
	public Transform Transform;

	public IStructureManager Structure;

	public long Cell;

	public Vector3 Position;

	public AttachmentPoint AttachmentPoint;

	public RotationKeyAttachmentMapping Data;

	public GameObject AnchorpointVisualizer;
}
