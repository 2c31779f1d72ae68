/*
 * Plain container for a spring vector and a stored previous rotation.
 */
using UnityEngine;

public class AddProceduralFirstPersonMovement {

    private Quaternion _lastRotation;

    public SpringVector2 AngleRotSpring;
}
