/*
 * Geometry helpers: a world-space axis-aligned box around a rotated, scaled BoxCollider, a mesh
 * volume summed from signed tetrahedra, and a box test against a cylinder approximated by its
 * bounding box. GetVolume builds on SignedVolumeOfTriangle; the other two stand alone.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

[SDKScript(Full = true)]
public static class ColliderExtensions
{
    public static Bounds GenerateBounds(this BoxCollider collider)
    {
        var rotation = collider.transform.rotation;
        var boundsCenterWS = collider.transform.position + rotation * collider.center;
        var distanceBetweenBoundsCenterWS = collider.size;

        // Size is scaled per axis by lossy scale before rotation, so each corner below lies half
        // of size times scale from the center along the rotated axes.
        var lossyScale = collider.transform.lossyScale;
        Vector3 distanceBetweenBoundsCenterWSRot = new Vector3(
            distanceBetweenBoundsCenterWS.x * lossyScale.x,
            distanceBetweenBoundsCenterWS.y * lossyScale.y,
            distanceBetweenBoundsCenterWS.z * lossyScale.z);
        // The box starts at zero size on the center and grows to enclose all eight rotated
        // corners: a 2x2x2 box at scale 1 turned 45° about y reaches about 1.41 along x and z,
        // giving roughly 2.83 x 2 x 2.
        var newBounds = new Bounds(boundsCenterWS, Vector3.zero);

        newBounds.Encapsulate(boundsCenterWS + rotation * (Vector3.right * distanceBetweenBoundsCenterWSRot.x / 2 + Vector3.up * distanceBetweenBoundsCenterWSRot.y / 2 + Vector3.forward * distanceBetweenBoundsCenterWSRot.z / 2));
        newBounds.Encapsulate(boundsCenterWS + rotation * (Vector3.right * distanceBetweenBoundsCenterWSRot.x / 2 + Vector3.up * distanceBetweenBoundsCenterWSRot.y / 2 + Vector3.forward * -distanceBetweenBoundsCenterWSRot.z / 2));
        newBounds.Encapsulate(boundsCenterWS + rotation * (Vector3.right * distanceBetweenBoundsCenterWSRot.x / 2 + Vector3.up * -distanceBetweenBoundsCenterWSRot.y / 2 + Vector3.forward * -distanceBetweenBoundsCenterWSRot.z / 2));
        newBounds.Encapsulate(boundsCenterWS + rotation * (Vector3.right * -distanceBetweenBoundsCenterWSRot.x / 2 + Vector3.up * -distanceBetweenBoundsCenterWSRot.y / 2 + Vector3.forward * -distanceBetweenBoundsCenterWSRot.z / 2));
        newBounds.Encapsulate(boundsCenterWS + rotation * (Vector3.right * -distanceBetweenBoundsCenterWSRot.x / 2 + Vector3.up * -distanceBetweenBoundsCenterWSRot.y / 2 + Vector3.forward * distanceBetweenBoundsCenterWSRot.z / 2));
        newBounds.Encapsulate(boundsCenterWS + rotation * (Vector3.right * -distanceBetweenBoundsCenterWSRot.x / 2 + Vector3.up * distanceBetweenBoundsCenterWSRot.y / 2 + Vector3.forward * distanceBetweenBoundsCenterWSRot.z / 2));
        newBounds.Encapsulate(boundsCenterWS + rotation * (Vector3.right * distanceBetweenBoundsCenterWSRot.x / 2 + Vector3.up * -distanceBetweenBoundsCenterWSRot.y / 2 + Vector3.forward * distanceBetweenBoundsCenterWSRot.z / 2));
        newBounds.Encapsulate(boundsCenterWS + rotation * (Vector3.right * -distanceBetweenBoundsCenterWSRot.x / 2 + Vector3.up * distanceBetweenBoundsCenterWSRot.y / 2 + Vector3.forward * -distanceBetweenBoundsCenterWSRot.z / 2));

        return newBounds;
    }

    /// <summary>
    /// Signed volume of the tetrahedron spanned by the origin and the three points, one sixth of
    /// their scalar triple product; its sign follows the winding order.
    /// </summary>
    public static float SignedVolumeOfTriangle(Vector3 p1, Vector3 p2, Vector3 p3)
    {
        float v321 = p3.x * p2.y * p1.z;
        float v231 = p2.x * p3.y * p1.z;
        float v312 = p3.x * p1.y * p2.z;
        float v132 = p1.x * p3.y * p2.z;
        float v213 = p2.x * p1.y * p3.z;
        float v123 = p1.x * p2.y * p3.z;
        return (1.0f / 6.0f) * (-v321 + v231 + v312 - v132 - v213 + v123);
    }

    public static float GetVolume(this Mesh mesh, Vector3 scale)
    {
        // Parts of these tetrahedra outside the mesh cancel, so for a closed mesh the sum is the
        // enclosed volume, and Abs removes dependence on overall winding.
        float volume = 0;
        Vector3[] vertices = mesh.vertices;
        int[] triangles = mesh.triangles;
        for (int i = 0; i < mesh.triangles.Length; i = i + 3)
        {
            Vector3 p1 = vertices[triangles[i + 0]];
            // Scale is applied per component to each vertex first, so a unit cube with scale
            // (2,1,1) gives 2.
            p1.Scale(scale);
            Vector3 p2 = vertices[triangles[i + 1]];
            p2.Scale(scale);
            Vector3 p3 = vertices[triangles[i + 2]];
            p3.Scale(scale);
            volume += SignedVolumeOfTriangle(p1, p2, p3);
        }
        return Mathf.Abs(volume);
    }


    public static bool CylinderIntersect(this Bounds boxBounds, Vector3 cylPos, float cylHeight, float cylRad)
    {
        // The cylinder becomes its axis-aligned box, centered on cylPos with half the height above
        // and below: radius 0.5 and height 2 give a 1x2x1 box, so corner regions beside the round
        // side also count as hits.
        Bounds cylBounds = new Bounds(cylPos, new Vector3(cylRad * 2f, cylHeight, cylRad * 2f));

        return boxBounds.Intersects(cylBounds);
    }
}
