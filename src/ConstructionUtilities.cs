/*
 * Provides the grid math for construction. Positions snap to a 0.25 m grid and rotations to 90°
 * steps. 3D grid coordinates pack into one Int64 cell key and unpack again. Positions map to 40 m
 * ownership cells, and rotations encode as a small sbyte key. GetRemovalPointFromAttachmentData
 * combines these to find a prefab's removal-point cell and checks it against ConstructionManager's
 * attachment map. ConstructionMesh stores a mesh with its vertex and triangle counts.
 */
using System;

using UnityEngine;
[SDKScript(Full = true)]
public static class ConstructionUtilities
{
    /// <summary>
    /// The grid is 4 slices per metre (0.25 m). GRID_MAX = 400000 grid units offsets each axis by
    /// ±100000 m, so each axis spans 800000 values. The largest key, about 800000³ = 5.12e17, fits
    /// in Int64.
    /// </summary>
    public const int GRID_SLICES = 4;
    public const float GRID_SIZE = 1f / GRID_SLICES;
    public const long GRID_MAX = 100000L * GRID_SLICES;
    public const long UNSIGNED_GRID_MAX = 2L * GRID_MAX;
    public const long UNSIGNED_GRID_MAX_SQUARED = UNSIGNED_GRID_MAX * UNSIGNED_GRID_MAX;

    public const int ROTATION_INTERVAL = 90;

    public const sbyte ROTATION_AXIS_STEPS = 4;
    public const sbyte ROTATION_AXIS_STEPS_SQUARED = ROTATION_AXIS_STEPS * ROTATION_AXIS_STEPS;

    /// <summary>
    /// Ownership cells are 40 m. The 2500-cell offset covers ±100000 m, and a row holds 5000 cells,
    /// so keys reach 25,000,000, within int.
    /// </summary>
    public const float OWNERSHIP_GRID_SIZE = 40f;
    public const int OWNERSHIP_GRID_MAX = 2500;
    public const int OWNERSHIP_UNSIGNED_GRID_MAX = OWNERSHIP_GRID_MAX * 2;
    public const int OWNERSHIP_UNSIGNED_GRID_MAX_SQUARED = OWNERSHIP_UNSIGNED_GRID_MAX * OWNERSHIP_UNSIGNED_GRID_MAX;

    /// <summary>
    /// Snaps each Euler angle to the nearest multiple of 90; for example, 44° becomes 0° and 46°
    /// becomes 90°.
    /// </summary>
    public static Quaternion QuantizeRotation(Quaternion rotation)
    {
        Vector3 euler = rotation.eulerAngles;
        euler.x = Mathf.Round(euler.x / ROTATION_INTERVAL) * ROTATION_INTERVAL;
        euler.y = Mathf.Round(euler.y / ROTATION_INTERVAL) * ROTATION_INTERVAL;
        euler.z = Mathf.Round(euler.z / ROTATION_INTERVAL) * ROTATION_INTERVAL;
        rotation.eulerAngles = euler;
        return rotation;
    }

    public static Vector3 QuantizePosition(Vector3 position)
    {
        return new Vector3(QuantiseFloat(position.x), QuantiseFloat(position.y), QuantiseFloat(position.z));
    }

    public static Vector3 QuantizeSeedPosition(Vector3 position)
    {
        return new Vector3(QuantiseFloatBy2Meter(position.x), QuantiseFloatByHalfMeter(position.y), QuantiseFloatBy2Meter(position.z));
    }

    /// <summary>
    /// Mathf.RoundToInt rounds a .5 to the even integer. So 1.13 → 4.52 → 5 → 1.25, but 0.125 → 0.5
    /// → 0 → 0.
    /// </summary>
    public static float QuantiseFloat(float value)
    {
        return Mathf.RoundToInt(value * GRID_SLICES) / (float)GRID_SLICES;
    }

    /// <summary>
    /// Same rounding at 2 m: 5 → 2.5 → 2 → 4, and 3 → 1.5 → 2 → 4.
    /// </summary>
    public static float QuantiseFloatBy2Meter(float value)
    {
        return Mathf.RoundToInt(value / 2f) * 2;
    }

    public static float QuantiseFloatByMeter(float value)
    {
        return Mathf.RoundToInt(value);
    }

    public static float QuantiseFloatByHalfMeter(float value)
    {
        return Mathf.RoundToInt(value * 2f) / 2f;
    }

    /// <summary>
    /// x index + 2500 + (z index + 2500) × 5000, with height ignored. Example: (50, y, −10) gives
    /// floor(1.25) = 1 → 2501 and floor(−0.25) = −1 → 2499 × 5000, a total of 12,497,501.
    /// </summary>
    public static int GetOwnershipCell(Vector3 position)
    {
        return (Mathf.FloorToInt(position.x / OWNERSHIP_GRID_SIZE) + OWNERSHIP_GRID_MAX) + (Mathf.FloorToInt(position.z / OWNERSHIP_GRID_SIZE) + OWNERSHIP_GRID_MAX) * OWNERSHIP_UNSIGNED_GRID_MAX;
    }

    /// <summary>
    /// Adding 1 + 5000 steps one cell in x and one in z, whose minimum corner is this cell's
    /// maximum corner.
    /// </summary>
    public static Vector2 GetOwnershipCellMax(int cell)
    {
        return GetOwnershipCellMin(cell + 1 + OWNERSHIP_UNSIGNED_GRID_MAX);
    }

    /// <summary>
    /// Inverse of GetOwnershipCell. For 12,497,501, 2501 − 2500 = 1 and 2499 − 2500 = −1, giving a
    /// corner at (40, −40).
    /// </summary>
    public static Vector2 GetOwnershipCellMin(int cell)
    {
        return (new Vector2(cell % OWNERSHIP_UNSIGNED_GRID_MAX, (cell / OWNERSHIP_UNSIGNED_GRID_MAX) % OWNERSHIP_UNSIGNED_GRID_MAX) - new Vector2(OWNERSHIP_GRID_MAX, OWNERSHIP_GRID_MAX)) * OWNERSHIP_GRID_SIZE;
    }

    public static Vector2 GetOwnershipCellCenter(int cell)
    {
        // 20 is half of the 40 m ownership cell size.
        return GetOwnershipCellMin(cell) + Vector2.one * 20;
    }

    /// <summary>
    /// Packs x + y × 800000 + z × 800000² after scaling each axis to grid units and adding the
    /// offset; GetVectorFromCell reverses it.
    /// </summary>
    public static Int64 GetCell(Vector3 position)
    {
        return (Int64)(Mathf.RoundToInt(position.x * GRID_SLICES) + GRID_MAX  + (Mathf.RoundToInt(position.y * GRID_SLICES) +  GRID_MAX)  * UNSIGNED_GRID_MAX +  (Mathf.RoundToInt(position.z * GRID_SLICES) +  GRID_MAX)  *  UNSIGNED_GRID_MAX_SQUARED );
   }

    /// <summary>
    /// Same packing without the ×4 scaling, so each axis is rounded whole units rather than quarter
    /// metres.
    /// </summary>
    public static Int64 GetCellOffsetRaw(Vector3 position)
    {
        return (Int64)(Mathf.RoundToInt(position.x) + GRID_MAX + (Mathf.RoundToInt(position.y) + GRID_MAX) * UNSIGNED_GRID_MAX + (Mathf.RoundToInt(position.z) + GRID_MAX) * UNSIGNED_GRID_MAX_SQUARED);
    }

    public static Int64 GetOwnerCellOffsetRaw(Vector3 position)
    {
        // The casts make the z term a long product; (z + 2500) × 25,000,000 exceeds int once z
        // passes about 85.
        return (Int64)(Mathf.RoundToInt(position.x) + OWNERSHIP_GRID_MAX + (Mathf.RoundToInt(position.y) + OWNERSHIP_GRID_MAX) * (Int64)OWNERSHIP_UNSIGNED_GRID_MAX + (Mathf.RoundToInt(position.z) + OWNERSHIP_GRID_MAX) * (Int64)OWNERSHIP_UNSIGNED_GRID_MAX_SQUARED);
    }

    public static StructureCell GetStructureCell(Vector3 position)
    {
        return new StructureCell(Mathf.RoundToInt(position.x * GRID_SLICES), Mathf.RoundToInt(position.y * GRID_SLICES), Mathf.RoundToInt(position.z * GRID_SLICES));
    }

    public static Int64 GetCell(StructureCell position)
    {
        return position.x + GRID_MAX + (position.y + GRID_MAX) * UNSIGNED_GRID_MAX +(position.z + GRID_MAX) * UNSIGNED_GRID_MAX_SQUARED;
    }
    //!!SEED CELL!!
    public static Int64 GetSeedCell(Vector3 position)
    {
        return (Int64)(Mathf.RoundToInt(position.x) * GRID_SLICES + GRID_MAX + (Mathf.RoundToInt(position.y) * GRID_SLICES + GRID_MAX) * UNSIGNED_GRID_MAX + (Mathf.RoundToInt(position.z) * GRID_SLICES + GRID_MAX) * UNSIGNED_GRID_MAX_SQUARED);
    }

    // rotation key can be used for comparing orientations
    public static SByte GetRotationKey(Quaternion rotation)
    {
        Vector3 euler = rotation.eulerAngles;
        // Key = x index + 4 × y index + 16 × z index, with indices in 90° steps; x is shifted by
        // one degree before clamping. Example: (0, 90, 0) gives 0 + 4 + 0 = 4, and
        // GetQuaternionFromKey(4) returns (0, 90, 0).
        return (SByte)(Mathf.RoundToInt(Mathfx.Clamp360(euler.x + 1) / ROTATION_INTERVAL) + Mathf.RoundToInt(Mathfx.Clamp360(euler.y) / ROTATION_INTERVAL) * ROTATION_AXIS_STEPS + Mathf.RoundToInt(Mathfx.Clamp360(euler.z) / ROTATION_INTERVAL) * ROTATION_AXIS_STEPS_SQUARED);
    }

    public static Vector3 GetVectorFromCell(Int64 key)
    {
        // Per axis it takes the key modulo 800000, subtracts the offset and multiplies by 0.25 m.
        return (new Vector3(key % UNSIGNED_GRID_MAX, (key / UNSIGNED_GRID_MAX) % UNSIGNED_GRID_MAX, (key / UNSIGNED_GRID_MAX_SQUARED) % UNSIGNED_GRID_MAX) - new Vector3(GRID_MAX, GRID_MAX, GRID_MAX)) * GRID_SIZE;
    }

    public static Vector3 GetVectorFromCell(StructureCell cell)
    {
        return GetVectorFromCell(GetCell(cell));
    }

    public static Quaternion GetQuaternionFromKey(SByte key)
    {
        return Quaternion.Euler(key % ROTATION_AXIS_STEPS * ROTATION_INTERVAL, (key / ROTATION_AXIS_STEPS) % ROTATION_AXIS_STEPS * ROTATION_INTERVAL, (key / ROTATION_AXIS_STEPS_SQUARED) % ROTATION_AXIS_STEPS * ROTATION_INTERVAL);
    }

    // Should return long.max if no result found
    public static Int64 GetRemovalPointFromAttachmentData(AttachmentData attachmentData, bool suppressError=false)
    {
        // Takes the prefab's first removal-type attachment point, moves it into world space by the
        // object's rotation and position, and snaps it to the grid.
        AttachmentPoint? attachmentPoint = null;
        var attachmentPoints = attachmentData.Prefab.GetAttachmentPoints();
        for (var j = 0; j < attachmentPoints.Count; j++)
        {
            var ap = attachmentPoints[j];
            if (ap.Type != AttachmentPointTypeManager.Get(AttachmentPointTypeManager.REMOVAL_POINT))
            {
                continue;
            }
            attachmentPoint = ap;
            break;
        }
        if (attachmentPoint.HasValue == false)
        {
            if (!suppressError)
            {
                Debug.LogError("Failed to find valid removal point!");
            }
            return Int64.MaxValue;
        }
        var position = attachmentData.ObjectPosition + attachmentData.ObjectRotation * attachmentPoint.Value.Position;
        //Quantize this point
        position = ConstructionUtilities.QuantizePosition(position);
        Int64 removalPoint = ConstructionUtilities.GetCell(position);
        // The cell is accepted only if ConstructionManager already holds a removal point there;
        // otherwise Int64.MaxValue is returned.
        if (!Singleton<ConstructionManager>.Instance.AttachmentPoints[AttachmentPointTypeManager.Get(AttachmentPointTypeManager.REMOVAL_POINT)].ContainsKey(removalPoint))
        {
            if(!suppressError)
            { 
                Debug.LogError($"No removal point found at {position}");
                DebugHelper.DrawCube(position, Vector3.one * StructureConstants.STRUCTURECELL_HALF, Quaternion.identity, Color.red, 500);
            }
            return Int64.MaxValue;
        }
		return removalPoint;
	}
}
[SDKScript(Full = true)]
public struct ConstructionMesh
{
    public Mesh Mesh;
    public uint VertexCount;
    public uint TriCount;

    /// <summary>
    /// Counts triangles from submesh 0 only, as its index count divided by 3.
    /// </summary>
    public ConstructionMesh(Mesh mesh)
    {
        Mesh = mesh;
        VertexCount = (uint)mesh.vertexCount;
        TriCount = (uint)mesh.GetTriangles(0).Length / 3;
    }
}
