/*
 * Grows a Rect just enough to include a point and returns the result; Rect is a struct, so the
 * caller's value is untouched. Whether the point lies left of, right of or within the x range, and
 * then above, below or within the y range, decides which edges move.
 */
using JetBrains.Annotations;

using UnityEngine;

using Object = UnityEngine.Object;

[SDKScript( Full = true )]
public static class RectExtensions
{
    [Pure]
    public static Rect Encapsulate( this Rect rect, Vector2 point )
    {
        // Contains treats xMax and yMax as exclusive, so a point exactly on those edges reaches
        // the later branches, which leave the size unchanged.
        if ( rect.Contains( point ) )
        {
            return rect;
        }

        if ( point.x < rect.xMin )
        {
            if ( point.y < rect.yMin )
            {
                // Rect (0,0,2,2) and point (-1,-1) give max (2,2) minus the point, so the rect
                // becomes size (3,3) at (-1,-1).
                var diff = rect.max - point;
                rect.Set( point.x, point.y, diff.x, diff.y );

                return rect;
            }

            if ( point.y > rect.yMax )
            {
                var min = new Vector2( point.x, rect.y );
                var max = new Vector2( rect.xMax, point.y );
                var diff = max - min;
                rect.Set( min.x, min.y, diff.x, diff.y );

                return rect;
            }

            rect.Set( point.x, rect.y, rect.xMax - point.x, rect.height );

            return rect;
        }

        if ( point.x > rect.xMax )
        {
            if ( point.y < rect.yMin )
            {
                var min = new Vector2( rect.x, point.y );
                var max = new Vector2( point.x, rect.yMax );
                var diff = max - min;
                rect.Set( min.x, min.y, diff.x, diff.y );

                return rect;
            }

            if ( point.y > rect.yMax )
            {
                var min = rect.position;
                var max = point;
                var diff = max - min;
                rect.Set( min.x, min.y, diff.x, diff.y );

                return rect;
            }

            rect.Set( rect.x, rect.y, point.x - rect.xMin, rect.height );

            return rect;
        }

        // Here x is already within range, so only the height grows: rect (0,0,2,2) with point
        // (1,5) becomes height 5.
        if ( point.y > rect.yMax )
        {
            rect.Set( rect.x, rect.y, rect.width, point.y - rect.yMin );

            return rect;
        }

        if ( point.y < rect.yMin )
        {
            rect.Set( rect.x, point.y, rect.width, rect.yMax - point.y );

            return rect;
        }

        return rect;
    }
}
