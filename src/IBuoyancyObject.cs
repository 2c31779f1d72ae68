using UnityEngine;

/// <summary>
/// Marks an object as being Buoyant 
/// </summary>
public interface IBuoyancyObject
{
    /// <summary>
    /// Adds a water collider to the buoyant object
    /// </summary>
    void AddWaterCollider( WaterCollider collider );

    /// <summary>
    /// Removes a water collider from the buoyant object
    /// </summary>
    void RemoveWaterCollider( WaterCollider collider );

    /// <summary>
    /// Gets a reference to the Buoyant object GameObject
    /// </summary>
    GameObject GetGameObject();

    /// <summary>
    /// Returns the max height of water colliders that the buoyant object should check for
    /// </summary>
    float GetWaterMaxHeight();
}
