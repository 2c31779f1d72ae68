using JetBrains.Annotations;

using UnityEngine;

using Object = UnityEngine.Object;

[SDKScript( Full = true )]
public static class QuaternionExtensions
{
    /// <summary>
    /// Compares w, x, y and z within Mathf.Approximately's small tolerance and returns false at the
    /// first component that differs.
    /// </summary>
    public static bool ValueEquals( [NotNull] this Quaternion thisRotation, Quaternion otherRotation )
    {
        if ( !Mathf.Approximately( thisRotation.w, otherRotation.w ) )
        {
            return false;
        }

        if ( !Mathf.Approximately( thisRotation.x, otherRotation.x ) )
        {
            return false;
        }

        if ( !Mathf.Approximately( thisRotation.y, otherRotation.y ) )
        {
            return false;
        }

        if ( !Mathf.Approximately( thisRotation.z, otherRotation.z ) )
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// False for a rotation with a NaN or infinite component or a zero length, which the engine
    /// cannot use.
    /// </summary>
    public static bool IsValid( this Quaternion q )
    {
        float sum = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
        return !float.IsNaN( sum ) && !float.IsInfinity( sum ) && sum > 1e-6f;
    }
}
