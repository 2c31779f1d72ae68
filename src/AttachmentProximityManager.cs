/*
 * Shows markers for attachment points of the active attachment types inside a cube around a
 * quantized build position. The searched region grows a little each fixed-update tick rather than
 * being scanned all at once. SetLocation moves the target cube and ActivateType switches scanning
 * on; the ProcessProximity coroutine then clamps the scanned box to the target, sweeps newly
 * uncovered faces through ConstructionManager's attachment lookup, and expires markers that fell
 * outside. Each shown point is a pooled GameObject tracked in _activeVisualisations, with its cell
 * mirrored in _visibleCellMap. RaycastAttachmentPoints picks the nearest shown point along a view
 * ray, and DeActivateAll hands every marker back to the pool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class AttachmentProximityManager : Singleton<AttachmentProximityManager>
{
    /// <summary>
    /// Places the target cube at the origin so _targetBounds and the default _scannedRange share a
    /// centre; nothing is scanned until ActivateType sets _isActive.
    /// </summary>
    public void Start()
    {
        this.SetLocation(Vector3.zero);
        base.StartCoroutine(this.ProcessProximity());
        this._waitCache = new WaitForFixedUpdate();
    }


    public IEnumerator ProcessProximity()
    {
        while (true)
        {
            if (this._isActive)
            {
                // Authorisation answers are cached for one tick only, so ownership changes are
                // picked up on the next pass.
                this._authCache.Clear();
                // Shrinking first drops the parts of the scanned box that left the target cube
                // after SetLocation moved it, so the expiry loop below removes their markers.
                this.ShrinkScanRange();
                this.ExpandScanRange();
                for (int index = 0; index < this._activeVisualisations.Count; index++)
                {
                    ActiveAnchorVisualisationData visualisation = this._activeVisualisations[index];
                    if (!this._scannedRange.Contains(visualisation.Position))
                    {
                        // ExpireItem removes the entry at index and shifts later entries down, so
                        // the index is stepped back to visit the element that moved into this
                        // slot.
                        this.ExpireItem(index);
                        index--;
                    }
                }
            }
            yield return _waitCache;
        }
    }


    /// <summary>
    /// Intersects the scanned box with the target cube on each axis. Example: scanned x from -7.5
    /// to 7.5 and a target moved to 1 to 16 gives scanned x from 1 to 7.5.
    /// </summary>
    private void ShrinkScanRange()
    {
        this._scannedRange.min = new Vector3(Mathf.Max(this._scannedRange.min.x, this._targetBounds.min.x), Mathf.Max(this._scannedRange.min.y, this._targetBounds.min.y), Mathf.Max(this._scannedRange.min.z, this._targetBounds.min.z));
        this._scannedRange.max = new Vector3(Mathf.Min(this._scannedRange.max.x, this._targetBounds.max.x), Mathf.Min(this._scannedRange.max.y, this._targetBounds.max.y), Mathf.Min(this._scannedRange.max.z, this._targetBounds.max.z));
    }


    /// <summary>
    /// Grows each of the six faces of the scanned box toward the target cube by 0.25 units per
    /// step, at most MAX_SEARCH_PERFRAME steps per face per call. It checks only the slab of cells
    /// just reached, so ground already swept is not searched again. With the 15-unit target and a
    /// box reset to zero size, each face needs 30 calls to reach its side, since 7.5 / 0.25 = 30.
    /// </summary>
    private void ExpandScanRange()
    {
        // Indexed by attachment type, then by cell. Every type in _activeTypes needs an entry
        // here, because the indexer below throws KeyNotFoundException for a missing key.
        Dictionary<ushort, Dictionary<long, RotationKeyAttachmentMapping>> attachmentPoints = Singleton<ConstructionManager>.Instance.AttachmentPoints;
        int steps = 0;
        while (this._scannedRange.max.x < this._targetBounds.max.x && steps < MAX_SEARCH_PERFRAME)
        {
            steps++;
            this._scannedRange.max += new Vector3(0.25f, 0f, 0f);
            // Sweeps the new +x face on a 0.25 grid over the y and z span shared by both boxes.
            // The 0.01 slack keeps the last sample despite float rounding, so a 15-unit span gives
            // 61 samples per axis.
            for (float y = Mathf.Max(this._scannedRange.min.y, this._targetBounds.min.y); y <= Mathf.Min(this._scannedRange.max.y, this._targetBounds.max.y) + 0.01f; y += 0.25f)
            {
                for (float z = Mathf.Max(this._scannedRange.min.z, this._targetBounds.min.z); z <= Mathf.Min(this._scannedRange.max.z, this._targetBounds.max.z) + 0.01f; z += 0.25f)
                {
                    long cell = ConstructionUtilities.GetCell(new Vector3(this._scannedRange.max.x, y, z));
                    // A cell holding points of several active types yields several calls, but
                    // AddVisiblePoint keeps only the first accepted one per cell.
                    foreach (ushort type in this._activeTypes)
                    {
                        RotationKeyAttachmentMapping anchors;
                        if (attachmentPoints[type].TryGetValue(cell, out anchors))
                        {
                            this.AddVisiblePoint(cell, anchors, type);
                        }
                    }
                }
            }
        }
        // The remaining five blocks repeat the same sweep for -x, +z, -z, +y and -y, each using
        // the box as already widened by the earlier blocks in this call.
        steps = 0;
        while (this._scannedRange.min.x > this._targetBounds.min.x && steps < MAX_SEARCH_PERFRAME)
        {
            steps++;
            this._scannedRange.min += new Vector3(-0.25f, 0f, 0f);
            for (float y = Mathf.Max(this._scannedRange.min.y, this._targetBounds.min.y); y <= Mathf.Min(this._scannedRange.max.y, this._targetBounds.max.y) + 0.01f; y += 0.25f)
            {
                for (float z = Mathf.Max(this._scannedRange.min.z, this._targetBounds.min.z); z <= Mathf.Min(this._scannedRange.max.z, this._targetBounds.max.z) + 0.01f; z += 0.25f)
                {
                    long cell = ConstructionUtilities.GetCell(new Vector3(this._scannedRange.min.x, y, z));
                    foreach (ushort type in this._activeTypes)
                    {
                        RotationKeyAttachmentMapping anchors;
                        if (attachmentPoints[type].TryGetValue(cell, out anchors))
                        {
                            this.AddVisiblePoint(cell, anchors, type);
                        }
                    }
                }
            }
        }
        steps = 0;
        while (this._scannedRange.max.z < this._targetBounds.max.z && steps < MAX_SEARCH_PERFRAME)
        {
            steps++;
            this._scannedRange.max += new Vector3(0f, 0f, 0.25f);
            for (float y = Mathf.Max(this._scannedRange.min.y, this._targetBounds.min.y); y <= Mathf.Min(this._scannedRange.max.y, this._targetBounds.max.y) + 0.01f; y += 0.25f)
            {
                for (float x = this._scannedRange.min.x; x <= this._scannedRange.max.x + 0.01f; x += 0.25f)
                {
                    long cell = ConstructionUtilities.GetCell(new Vector3(x, y, this._scannedRange.max.z));
                    foreach (ushort type in this._activeTypes)
                    {
                        RotationKeyAttachmentMapping anchors;
                        if (attachmentPoints[type].TryGetValue(cell, out anchors))
                        {
                            this.AddVisiblePoint(cell, anchors, type);
                        }
                    }
                }
            }
        }
        steps = 0;
        while (this._scannedRange.min.z > this._targetBounds.min.z && steps < MAX_SEARCH_PERFRAME)
        {
            steps++;
            this._scannedRange.min += new Vector3(0f, 0f, -0.25f);
            for (float y = Mathf.Max(this._scannedRange.min.y, this._targetBounds.min.y); y <= Mathf.Min(this._scannedRange.max.y, this._targetBounds.max.y) + 0.01f; y += 0.25f)
            {
                for (float x = Mathf.Max(this._scannedRange.min.x, this._targetBounds.min.x); x <= Mathf.Min(this._scannedRange.max.x, this._targetBounds.max.x) + 0.01f; x += 0.25f)
                {
                    long cell = ConstructionUtilities.GetCell(new Vector3(x, y, this._scannedRange.min.z));
                    foreach (ushort type in this._activeTypes)
                    {
                        RotationKeyAttachmentMapping anchors;
                        if (attachmentPoints[type].TryGetValue(cell, out anchors))
                        {
                            this.AddVisiblePoint(cell, anchors, type);
                        }
                    }
                }
            }
        }
        steps = 0;
        while (this._scannedRange.max.y < this._targetBounds.max.y && steps < MAX_SEARCH_PERFRAME)
        {
            steps++;
            this._scannedRange.max += new Vector3(0f, 0.25f, 0f);
            for (float z = Mathf.Max(this._scannedRange.min.z, this._targetBounds.min.z); z <= Mathf.Min(this._scannedRange.max.z, this._targetBounds.max.z) + 0.01f; z += 0.25f)
            {
                for (float x = Mathf.Max(this._scannedRange.min.x, this._targetBounds.min.x); x <= Mathf.Min(this._scannedRange.max.x, this._targetBounds.max.x) + 0.01f; x += 0.25f)
                {
                    long cell = ConstructionUtilities.GetCell(new Vector3(x, this._scannedRange.max.y, z));
                    foreach (ushort type in this._activeTypes)
                    {
                        RotationKeyAttachmentMapping anchors;
                        if (attachmentPoints[type].TryGetValue(cell, out anchors))
                        {
                            this.AddVisiblePoint(cell, anchors, type);
                        }
                    }
                }
            }
        }
        steps = 0;
        while (this._scannedRange.min.y > this._targetBounds.min.y && steps < MAX_SEARCH_PERFRAME)
        {
            steps++;
            this._scannedRange.min += new Vector3(0f, -0.25f, 0f);
            for (float z = Mathf.Max(this._scannedRange.min.z, this._targetBounds.min.z); z <= Mathf.Min(this._scannedRange.max.z, this._targetBounds.max.z) + 0.01f; z += 0.25f)
            {
                for (float x = Mathf.Max(this._scannedRange.min.x, this._targetBounds.min.x); x <= Mathf.Min(this._scannedRange.max.x, this._targetBounds.max.x) + 0.01f; x += 0.25f)
                {
                    long cell = ConstructionUtilities.GetCell(new Vector3(x, this._scannedRange.min.y, z));
                    foreach (ushort type in this._activeTypes)
                    {
                        RotationKeyAttachmentMapping anchors;
                        if (attachmentPoints[type].TryGetValue(cell, out anchors))
                        {
                            this.AddVisiblePoint(cell, anchors, type);
                        }
                    }
                }
            }
        }
    }


    /// <summary>
    /// Finds the shown point whose marker collider the ray hits closest to the eye, within
    /// BUILD_CASTDISTANCE plus castLengthDelta. One shared collider is moved onto each marker
    /// position in turn and tested with Collider.Raycast, which checks only that collider, so the
    /// cost grows with the number of markers. With no hit it returns false, the Disabled type, a
    /// default point and null data.
    /// </summary>
    public bool RaycastAttachmentPoints(Vector3 eyePosition, Vector3 direction, float castLengthDelta, out AttachmentPoint point, out RotationKeyAttachmentMapping data, out ushort type)
    {
        float nearestDistance = float.MaxValue;
        bool result = false;
        List<ActiveAnchorVisualisationData> activeVisualisations = this._activeVisualisations;
        type = AttachmentPointTypeManager.Get("Disabled");
        point = default(AttachmentPoint);
        data = null;
        // Editor debug lines: green covers the first castLengthDelta units of the ray, and blue
        // runs from there to BUILD_CASTDISTANCE.
        Debug.DrawLine(eyePosition + direction * castLengthDelta, eyePosition + direction * BUILD_CASTDISTANCE, Color.blue);
        Debug.DrawLine(eyePosition, eyePosition + direction * castLengthDelta, Color.green);
        for (int i = 0; i < activeVisualisations.Count; i++)
        {
            this.MagicalAnchorRaycastColliderTransform.position = activeVisualisations[i].Position;
            RaycastHit raycastHit;
            // The strict comparison keeps the earlier marker when two hits lie at equal distance.
            if (this.MagicalAnchorRaycastCollider.Raycast(new Ray(eyePosition, direction), out raycastHit, BUILD_CASTDISTANCE + castLengthDelta) && nearestDistance > raycastHit.distance)
            {
                point = activeVisualisations[i].AttachmentPoint;
                nearestDistance = raycastHit.distance;
                type = activeVisualisations[i].AttachmentPoint.Type;
                data = activeVisualisations[i].Data;
                result = true;
            }
        }
        return result;
    }


    /// <summary>
    /// Creates a marker for a cell unless the cell already has one, its point reports not visible,
    /// or the owning structure manager denies authorisation. A rejected cell is not added to
    /// _visibleCellMap, so a later call for the same cell is evaluated again.
    /// </summary>
    private void AddVisiblePoint(long cell, RotationKeyAttachmentMapping point, ushort type)
    {
        if (this._visibleCellMap.Contains(cell))
        {
            return;
        }
        Vector3 cellPosition = ConstructionUtilities.GetVectorFromCell(cell);
        int ownershipCell = ConstructionUtilities.GetOwnershipCell(cellPosition);
        // The as-cast gives null when the cell's manager is not a StructureManagerProxy; such
        // cells, like cells with no manager, stay authorised by default.
        StructureManagerProxy structureManagerProxy = Singleton<ConstructionManager>.Instance.GetStructureCellManager(cellPosition) as StructureManagerProxy;
        bool authorised = true;
        // IsAuthorised is asked at most once per ownership cell until ProcessProximity next clears
        // _authCache; later cells reuse the cached answer.
        if (structureManagerProxy != null && !this._authCache.TryGetValue(ownershipCell, out authorised))
        {
            authorised = structureManagerProxy.IsAuthorised(ownershipCell);
            this._authCache[ownershipCell] = authorised;
        }
        if (!point.IsVisible() || !authorised)
        {
            return;
        }
        ActiveAnchorVisualisationData visualisation = new ActiveAnchorVisualisationData
        {
            Position = ConstructionUtilities.GetVectorFromCell(cell),
            Cell = cell,
            Data = point
        };
        visualisation.AttachmentPoint = new AttachmentPoint
        {
            Position = visualisation.Position,
            Type = type
        };
        visualisation.AnchorpointVisualizer = Singleton<RuntimeAssetManager>.Instance.RefList.AttachmentPointVisualisation;
        // The marker comes from the object pool and belongs to this entry until ExpireItem or
        // DeActivateAll hands it back.
        visualisation.Transform = Singleton<GameObjectPool>.Instance.GetPooledObject(visualisation.AnchorpointVisualizer).transform;
        visualisation.Transform.gameObject.SetActive(true);
        visualisation.Transform.position = visualisation.Position;
        this._activeVisualisations.Add(visualisation);
        // Keeps _visibleCellMap in step with _activeVisualisations; the two must always change
        // together.
        this._visibleCellMap.Add(cell);
    }


    /// <summary>
    /// Removes one marker and its cell record and returns the GameObject to the pool. Later list
    /// entries shift down by one, which callers iterating by index must allow for.
    /// </summary>
    private void ExpireItem(int index)
    {
        ActiveAnchorVisualisationData visualisation = this._activeVisualisations[index];
        this._visibleCellMap.Remove(visualisation.Cell);
        this._activeVisualisations.RemoveAt(index);
        Singleton<GameObjectPool>.Instance.ReturnObject(visualisation.Transform.gameObject);
    }


    /// <summary>
    /// Quantizes the position and recentres the target cube on it. A small move keeps the scanned
    /// box, so the next tick only trims and extends its edges. A move of more than SCAN_RANGE from
    /// the box centre, for example from 0 to 20 along x, restarts the box at zero size at the new
    /// position, and markers outside it expire on the next tick.
    /// </summary>
    public void SetLocation(Vector3 position)
    {
        this._position = ConstructionUtilities.QuantizePosition(position);
        this._targetBounds.center = this._position;
        if ((this._scannedRange.center - this._position).magnitude > SCAN_RANGE)
        {
            this._scannedRange = new Bounds(this._position, Vector3.zero);
        }
    }


    /// <summary>
    /// Switches scanning on but leaves _scannedRange as it is, so points of a newly added type
    /// inside the already swept box appear only if they are registered afterwards or the box is
    /// swept again.
    /// </summary>
    public void ActivateType(ushort type)
    {
        if (this._activeTypes.Contains(type))
        {
            return;
        }
        this._activeTypes.Add(type);
        this._isActive = true;
    }


    /// <summary>
    /// Shrinks the box to zero size around its current centre so the next activation sweeps from
    /// scratch. Pooled objects are returned only while the pool singleton still exists; the lists
    /// are cleared either way.
    /// </summary>
    public void DeActivateAll()
    {
        if (!this._isActive)
        {
            return;
        }
        this._isActive = false;
        this._scannedRange.size = Vector3.zero;
        this._activeTypes.Clear();
        if (Singleton<GameObjectPool>.HasInstance())
        {
            for (int i = 0; i < this._activeVisualisations.Count; i++)
            {
                Singleton<GameObjectPool>.Instance.ReturnObject(this._activeVisualisations[i].Transform.gameObject);
            }
        }
        this._activeVisualisations.Clear();
        this._visibleCellMap.Clear();
    }


    /// <summary>
    /// Editor gizmo outlining the currently swept box.
    /// </summary>
    public void OnDrawGizmos()
    {
        Gizmos.color = Color.blue;
        Gizmos.DrawWireCube(this._scannedRange.center, this._scannedRange.size);
    }


    /// <summary>
    /// Adds only points inside the already swept box; points outside it are found when expansion
    /// reaches their cell.
    /// </summary>
    public void RegisterAttachmentPoint(long cell, ushort type, RotationKeyAttachmentMapping attachmentPoint)
    {
        Vector3 cellPosition = ConstructionUtilities.GetVectorFromCell(cell);
        if (this._isActive && this._activeTypes.Contains(type) && this._scannedRange.Contains(cellPosition))
        {
            this.AddVisiblePoint(cell, attachmentPoint, type);
        }
    }


    /// <summary>
    /// Matches on cell alone, so the marker removed is whichever entry holds that cell, whatever
    /// type is passed in.
    /// </summary>
    public void UnRegisterAttachmentPoint(long cell, ushort type)
    {
        Vector3 cellPosition = ConstructionUtilities.GetVectorFromCell(cell);
        if (this._isActive && this._activeTypes.Contains(type) && this._scannedRange.Contains(cellPosition))
        {
            int index = this._activeVisualisations.FindIndex(x => x.Cell == cell);
            if (index >= 0)
            {
                this.ExpireItem(index);
            }
        }
    }


    /// <summary>
    /// Edge length of the target cube, and also the distance SetLocation uses to decide whether to
    /// restart the scan.
    /// </summary>
    public const float SCAN_RANGE = 15f;


    private readonly List<ActiveAnchorVisualisationData> _activeVisualisations = new List<ActiveAnchorVisualisationData>();


    /// <summary>
    /// Cells that currently have a marker, used by AddVisiblePoint to refuse duplicates.
    /// </summary>
    private readonly HashSet<long> _visibleCellMap = new HashSet<long>();


    public const float BUILD_CASTDISTANCE = 5f;


    /// <summary>
    /// Number of 0.25-unit steps each face may grow per tick.
    /// </summary>
    public const int MAX_SEARCH_PERFRAME = 1;


    /// <summary>
    /// Region already searched; it starts at zero size and grows toward _targetBounds.
    /// </summary>
    private Bounds _scannedRange;


    private Bounds _targetBounds = new Bounds(Vector3.zero, new Vector3(SCAN_RANGE, SCAN_RANGE, SCAN_RANGE));


    private Vector3 _position;


    private HashSet<ushort> _activeTypes = new HashSet<ushort>();


    private bool _isActive;


    /// <summary>
    /// Single collider moved onto each marker during RaycastAttachmentPoints, together with its
    /// transform below.
    /// </summary>
    public Collider MagicalAnchorRaycastCollider;


    public Transform MagicalAnchorRaycastColliderTransform;


    private WaitForFixedUpdate _waitCache;


    /// <summary>
    /// Maps an ownership cell to its IsAuthorised result, valid for one tick.
    /// </summary>
    private Dictionary<int, bool> _authCache = new Dictionary<int, bool>();
}
