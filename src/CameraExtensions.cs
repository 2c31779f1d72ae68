using System;
using UnityEngine;

/// <summary>
/// Class that contains extension methods as they relate to <see cref="Camera"/> objects.
/// </summary>
[SDKScript(Full = true)]
public static class CameraExtensions
{
    /// <summary>
    /// Whether <see cref="Camera"/> can see <see cref="Bounds"/> object.
    /// </summary>
    /// <param name="camera">The camera.</param>
    /// <param name="bounds">The bounds.</param>
    /// <returns></returns>
    public static bool IsBoundsVisible(this Camera camera, Bounds bounds)
    {
        // The eight points below cover every sign combination of the extents, so together they are
        // the eight corners of the box. The names do not describe their positions.
        var min = bounds.center + new Vector3(bounds.extents.x, bounds.extents.y, bounds.extents.z);
        var max = bounds.center + new Vector3(bounds.extents.x, -bounds.extents.y, bounds.extents.z);
        var topLeft = bounds.center + new Vector3(bounds.extents.x, bounds.extents.y, -bounds.extents.z);
        var bottomRight = bounds.center + new Vector3(bounds.extents.x, -bounds.extents.y, -bounds.extents.z);
        var topLeftBack = bounds.center + new Vector3(-bounds.extents.x, bounds.extents.y, bounds.extents.z);
        var bottomLeftBack = bounds.center + new Vector3(-bounds.extents.x, -bounds.extents.y, bounds.extents.z);
        var topLeftFront = bounds.center + new Vector3(-bounds.extents.x, bounds.extents.y, -bounds.extents.z);
        var bottomLeftFront = bounds.center + new Vector3(-bounds.extents.x, -bounds.extents.y, -bounds.extents.z);

        // The box counts as visible as soon as one corner projects inside the pixel rect in front
        // of the camera. The || stops at the first hit. A box bigger than the view whose corners
        // all fall outside the screen returns false.
        return camera.IsInsideScreen(camera.WorldToScreenPoint(min)) ||
            camera.IsInsideScreen(camera.WorldToScreenPoint(max)) ||
            camera.IsInsideScreen(camera.WorldToScreenPoint(topLeft)) ||
            camera.IsInsideScreen(camera.WorldToScreenPoint(bottomRight)) ||
            camera.IsInsideScreen(camera.WorldToScreenPoint(topLeftBack)) ||
            camera.IsInsideScreen(camera.WorldToScreenPoint(bottomLeftBack)) ||
            camera.IsInsideScreen(camera.WorldToScreenPoint(topLeftFront)) ||
            camera.IsInsideScreen(camera.WorldToScreenPoint(bottomLeftFront));
    }

    /// <summary>
    /// Whether the on screen position is within camera pixel rect.
    /// </summary>
    /// <param name="cam">The camera.</param>
    /// <param name="screenPos">The screen position.</param>
    /// <returns></returns>
    public static bool IsInsideScreen(this Camera cam, Vector3 screenPos)
    {
        // WorldToScreenPoint puts the distance from the camera in z. A point behind the camera can
        // still land inside the rect in x and y, so the z > 0 test is what keeps such points from
        // counting.
        return cam.pixelRect.Contains(screenPos.xy()) && screenPos.z > 0;
    }

    #region Frustum
    /// <summary>
    /// Gets the point of the cam's frustum top in world space.
    /// </summary>
    /// <param name="cam">The cam.</param>
    /// <param name="distance">The distance.</param>
    /// <returns></returns>
    public static Vector3 GetFrustumTop(this Camera cam, float distance)
    {
        // This is half the view height at the given distance. For example, a fieldOfView of 60 and
        // a distance of 10 give 10 * tan(30°) ≈ 5.77. fieldOfView is vertical, so the result is
        // used as a y offset in camera space.
        float height = distance * Mathf.Tan(cam.fieldOfView * Mathf.Deg2Rad / 2);
        // The point is built in camera-local space, with +z forward, and then moved to world
        // space. Camera position, rotation and scale therefore all apply.
        return cam.transform.TransformPoint(new Vector3(0, height, distance));
    } //..............................GetFrustumTop()
    /// <summary>
    /// Gets the point of the cam's frustum bottom in world space.
    /// </summary>
    /// <param name="cam">The cam.</param>
    /// <param name="distance">The distance.</param>
    /// <returns></returns>
    public static Vector3 GetFrustumBottom(this Camera cam, float distance)
    {
        // This uses the same half-height as GetFrustumTop, mirrored below the centreline.
        float height = distance * Mathf.Tan(cam.fieldOfView * Mathf.Deg2Rad / 2);
        return cam.transform.TransformPoint(new Vector3(0, -height, distance));
    } //..............................GetFrustumBottom()
    /// <summary>
    /// Gets the point of the cam's frustum left in world space.
    /// </summary>
    /// <param name="cam">The cam.</param>
    /// <param name="distance">The distance.</param>
    /// <returns></returns>
    public static Vector3 GetFrustumLeft(this Camera cam, float distance)
    {
        // The horizontal half-size comes from the vertical one through aspect. With the numbers
        // above (height 5.77) and an aspect of 16/9, the width is about 10.26.
        float height = distance * Mathf.Tan(cam.fieldOfView * Mathf.Deg2Rad / 2);
        float width = height * cam.aspect;
        return cam.transform.TransformPoint(new Vector3(-width, 0, distance));
    } //..............................GetFrustumLeft()

    /// <summary>
    /// Gets the point of the cam's frustum right in world space.
    /// </summary>
    /// <param name="cam">The cam.</param>
    /// <param name="distance">The distance.</param>
    /// <returns></returns>
    public static Vector3 GetFrustumRight(this Camera cam, float distance)
    {
        // This matches GetFrustumLeft with the sign of x flipped.
        float height = distance * Mathf.Tan(cam.fieldOfView * Mathf.Deg2Rad / 2);
        float width = height * cam.aspect;
        return cam.transform.TransformPoint(new Vector3(width, 0, distance));
    } //..............................GetFrustumRight()

    /// <summary>
    /// Make a plane connecting the top and centreline of the rectangle
    /// </summary>
    /// <param name="cam">The cam.</param>
    /// <returns></returns>
    public static Plane GetFrustumTopPlane(this Camera cam)
    {
        var ptNear = cam.GetFrustumTop(cam.nearClipPlane); //point on the near rectangle (top-middle)
        // Both points lie on the line from the camera through the top edge of the view. Any two
        // distinct distances would give the same direction, and the extra 1 only keeps them apart.
        var ptFar = cam.GetFrustumTop(cam.nearClipPlane + 1.0f); //nearClipPlane+0 == the same point as ptNear; +1 is one unit away
        var dirPlane = (ptFar - ptNear).normalized; //line connecting ptNear and ptFar
        var dirRight = cam.transform.right; //line connecting left and right edges of the frustum rect
        // The side plane contains the edge direction and the camera's right axis, so its normal is
        // their cross product. Which side the normal faces follows from the operand order.
        // Swapping the operands flips it.
        var normal = Vector3.Cross(dirPlane, dirRight).normalized; //normal of the plane you get from cross product
        // Every side plane of the frustum passes through the camera position, so that point
        // anchors the plane whatever the near clip distance.
        return new Plane(normal, cam.transform.position); //construct the plane
    } //..............................GetFrustumTopPlane()

    /// <summary>
    /// Same as the GetFrustumTopPlane() but for the bottom
    /// </summary>
    /// <param name="cam">The cam.</param>
    /// <returns></returns>
    public static Plane GetFrustumBottomPlane(this Camera cam)
    {
        var ptNear = cam.GetFrustumBottom(cam.nearClipPlane);
        var ptFar = cam.GetFrustumBottom(cam.nearClipPlane + 1.0f);
        var dirPlane = (ptFar - ptNear).normalized;
        var dirRight = cam.transform.right;
        // This uses the same operand order as the top plane. Compared with the top plane, only the
        // edge direction differs.
        var normal = Vector3.Cross(dirPlane, dirRight).normalized;
        return new Plane(normal, cam.transform.position);
    } //..............................GetFrustumBottomPlane()

    /// <summary>
    /// Same as the GetFrustumTopPlane() but for the left
    /// </summary>
    /// <param name="cam">The cam.</param>
    /// <returns></returns>
    public static Plane GetFrustumLeftPlane(this Camera cam)
    {
        var ptNear = cam.GetFrustumLeft(cam.nearClipPlane);
        var ptFar = cam.GetFrustumLeft(cam.nearClipPlane + 1.0f);
        var dirPlane = (ptFar - ptNear).normalized;
        var dirUp = cam.transform.up;
        // Left and right planes contain the camera's up axis instead of its right axis, because
        // their edges run vertically.
        var normal = Vector3.Cross(dirPlane, dirUp).normalized;
        return new Plane(normal, cam.transform.position);
    } //..............................GetFrustumLeftPlane()

    /// <summary>
    /// Same as the GetFrustumTopPlane() but for the right
    /// </summary>
    /// <param name="cam">The cam.</param>
    /// <returns></returns>
    public static Plane GetFrustumRightPlane(this Camera cam)
    {
        var ptNear = cam.GetFrustumRight(cam.nearClipPlane);
        var ptFar = cam.GetFrustumRight(cam.nearClipPlane + 1.0f);
        var dirPlane = (ptFar - ptNear).normalized;
        var dirUp = cam.transform.up;
        // The operand order matches the left plane, so any change to the orientation convention
        // must be made in both.
        var normal = Vector3.Cross(dirPlane, dirUp).normalized;
        return new Plane(normal, cam.transform.position);
    } //..............................GetFrustumRightPlane()

    /// <summary>
    /// Get the world-space side corner frustum
    /// </summary>
    /// <param name="cam">The cam.</param>
    /// <param name="distance">The distance.</param>
    /// <returns></returns>
    public static Vector3 GetFrustumCornerTopLeft(this Camera cam, float distance)
    {
        // This is the same width and height as the edge helpers. Here both offsets are applied at
        // once, giving a corner of the view rectangle at this distance.
        float height = distance * Mathf.Tan(cam.fieldOfView * Mathf.Deg2Rad / 2);
        float width = height * cam.aspect;
        return cam.transform.TransformPoint(new Vector3(-width, height, distance));
    } //..............................GetFrustumCornerTopLeft()

    /// <summary>
    /// Gets the frustum corner top right.
    /// </summary>
    /// <param name="cam">The cam.</param>
    /// <param name="distance">The distance.</param>
    /// <returns></returns>
    public static Vector3 GetFrustumCornerTopRight(this Camera cam, float distance)
    {
        float height = distance * Mathf.Tan(cam.fieldOfView * Mathf.Deg2Rad / 2);
        float width = height * cam.aspect;
        return cam.transform.TransformPoint(new Vector3(width, height, distance));
    } //..............................GetFrustumCornerTopRight()

    /// <summary>
    /// Gets the frustum corner bottom left.
    /// </summary>
    /// <param name="cam">The cam.</param>
    /// <param name="distance">The distance.</param>
    /// <returns></returns>
    public static Vector3 GetFrustumCornerBottomLeft(this Camera cam, float distance)
    {
        float height = distance * Mathf.Tan(cam.fieldOfView * Mathf.Deg2Rad / 2);
        float width = height * cam.aspect;
        return cam.transform.TransformPoint(new Vector3(-width, -height, distance));
    } //..............................GetFrustumCornerBottomLeft()

    /// <summary>
    /// Gets the frustum corner bottom right.
    /// </summary>
    /// <param name="cam">The cam.</param>
    /// <param name="distance">The distance.</param>
    /// <returns></returns>
    public static Vector3 GetFrustumCornerBottomRight(this Camera cam, float distance)
    {
        float height = distance * Mathf.Tan(cam.fieldOfView * Mathf.Deg2Rad / 2);
        float width = height * cam.aspect;
        return cam.transform.TransformPoint(new Vector3(width, -height, distance));
    } //..............................GetFrustumCornerBottomRight()

    /// <summary>
    /// Ray from the frustum corner top left.
    /// </summary>
    /// <param name="cam">The cam.</param>
    /// <returns></returns>
    public static Ray GetFrustumRayTopLeft(this Camera cam)
    {
        var ptNear = cam.GetFrustumCornerTopLeft(cam.nearClipPlane);
        var ptFar = cam.GetFrustumCornerTopLeft(cam.nearClipPlane + 1.0f);
        // The ray starts on the near clip plane rather than at the camera. Its direction runs
        // along the frustum's corner edge, found from two points one unit apart.
        return new Ray(ptNear, (ptFar - ptNear).normalized);
    } //..............................GetFrustumRayTopLeft()

    /// <summary>
    /// Ray from the frustum corner top right.
    /// </summary>
    /// <param name="cam">The cam.</param>
    /// <returns></returns>
    public static Ray GetFrustumRayTopRight(this Camera cam)
    {
        var ptNear = cam.GetFrustumCornerTopRight(cam.nearClipPlane);
        var ptFar = cam.GetFrustumCornerTopRight(cam.nearClipPlane + 1.0f);
        // The construction matches GetFrustumRayTopLeft with the opposite x sign.
        return new Ray(ptNear, (ptFar - ptNear).normalized);
    } //..............................GetFrustumRayTopRight()

    /// <summary>
    /// Ray from the frustum corner bottom left.
    /// </summary>
    /// <param name="cam">The cam.</param>
    /// <returns></returns>
    public static Ray GetFrustumRayBottomLeft(this Camera cam)
    {
        var ptNear = cam.GetFrustumCornerBottomLeft(cam.nearClipPlane);
        var ptFar = cam.GetFrustumCornerBottomLeft(cam.nearClipPlane + 1.0f);
        // The construction matches GetFrustumRayTopLeft with the opposite y sign.
        return new Ray(ptNear, (ptFar - ptNear).normalized);
    } //..............................GetFrustumRayBottomLeft()

    /// <summary>
    /// Ray from the frustum corner bottom right.
    /// </summary>
    /// <param name="cam">The cam.</param>
    /// <returns></returns>
    public static Ray GetFrustumRayBottomRight(this Camera cam)
    {
        var ptNear = cam.GetFrustumCornerBottomRight(cam.nearClipPlane);
        var ptFar = cam.GetFrustumCornerBottomRight(cam.nearClipPlane + 1.0f);
        // The construction matches GetFrustumRayTopLeft with both signs flipped.
        return new Ray(ptNear, (ptFar - ptNear).normalized);
    } //..............................GetFrustumRayBottomRight()

    /// <summary>
    /// Returns true if the bounds intersect any of the top, bottom, left or right planes of this camera's frustum, otherwise returns false.
    /// </summary>
    /// <param name="cam">The cam.</param>
    /// <param name="b">The b.</param>
    /// <returns></returns>
    public static bool PlanesBoundCheck(this Camera cam, Bounds b)
    {
        //Check the top plane, bottom, left and right.
        var plane = cam.GetFrustumTopPlane();
        // The planes are built and tested one at a time, so the method returns on the first plane
        // that reports an intersection and skips building the rest.
        if (Mathfx.IntersectsBounds(plane, b))
            return true;
        plane = cam.GetFrustumBottomPlane();
        if (Mathfx.IntersectsBounds(plane, b))
            return true;
        plane = cam.GetFrustumLeftPlane();
        if (Mathfx.IntersectsBounds(plane, b))
            return true;
        plane = cam.GetFrustumRightPlane();
        if (Mathfx.IntersectsBounds(plane, b))
            return true;
        // Reached only when none of the four side planes reports an intersection. The near and far
        // planes are never tested.
        return false;
    } //..............................PlanesBoundCheck()
    #endregion

    #region WorldBoundsToViewportRect
    /// <summary>
    /// Converts the world bounds to viewport rect.
    /// </summary>
    /// <param name="camera">The camera.</param>
    /// <param name="bounds">The bounds.</param>
    /// <returns></returns>
    public static Rect WorldBoundsToViewportRect(this Camera camera, Bounds bounds)
    {
        // This is the same value as bounds.extents, computed from size.
        var extents = bounds.size / 2;

        // As in IsBoundsVisible, these are the eight corners of the box.
        var min = bounds.center + new Vector3(extents.x, extents.y, extents.z);
        var max = bounds.center + new Vector3(extents.x, -extents.y, extents.z);
        var topLeft = bounds.center + new Vector3(extents.x, extents.y, -extents.z);
        var bottomRight = bounds.center + new Vector3(extents.x, -extents.y, -extents.z);
        var topLeftBack = bounds.center + new Vector3(-extents.x, extents.y, extents.z);
        var bottomLeftBack = bounds.center + new Vector3(-extents.x, -extents.y, extents.z);
        var topLeftFront = bounds.center + new Vector3(-extents.x, extents.y, -extents.z);
        var bottomLeftFront = bounds.center + new Vector3(-extents.x, -extents.y, -extents.z);

        // Viewport coordinates run from 0 to 1 across the camera rect. Only x and y are kept, so
        // depth plays no part in the result.
        var minRect = camera.WorldToViewportPoint(min).xy();
        var maxRect = camera.WorldToViewportPoint(max).xy();
        var topLeftRect = camera.WorldToViewportPoint(topLeft).xy();
        var bottomRightRect = camera.WorldToViewportPoint(bottomRight).xy();
        var topLeftBackRect = camera.WorldToViewportPoint(topLeftBack).xy();
        var bottomLeftBackRect = camera.WorldToViewportPoint(bottomLeftBack).xy();
        var topLeftFrontRect = camera.WorldToViewportPoint(topLeftFront).xy();
        var bottomLeftFrontRect = camera.WorldToViewportPoint(bottomLeftFront).xy();

        // The rect starts as a zero-size rect at the first corner, and each later corner is folded
        // in. Because of this, the starting corner does not need to be the smallest one.
        var rect = new Rect(minRect, default(Vector2));
        rect = rect.Encapsulate(maxRect);
        rect = rect.Encapsulate(topLeftRect);
        rect = rect.Encapsulate(bottomRightRect);
        rect = rect.Encapsulate(topLeftBackRect);
        rect = rect.Encapsulate(bottomLeftBackRect);
        rect = rect.Encapsulate(topLeftFrontRect);
        rect = rect.Encapsulate(bottomLeftFrontRect);

        // Corners outside the view give values below 0 or above 1, so the rect can extend past the
        // viewport.
        return rect;
    }
    #endregion
}
