/*
 * Subclass of PlayerCamera with no members of its own; inherits all behaviour.
 */
using UnityEngine;

public class PlayerCameraServer : PlayerCamera
{
    
}
