/*
 * Biome-affected object contract exposing only its position as a Vector3.
 */
using UnityEngine;

public interface IBiomeAffectedObject
{
    Vector3 GetPosition();
}
