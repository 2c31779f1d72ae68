/*
 * Sizes a BoxCollider on the object from the fixed Bounds set on this builder, and later removes,
 * toggles or reports that collider.
 */
using UnityEngine;

public class BoxColliderBuilder : ColliderBuilder
{
    /// <summary>
    /// Its size and center are copied straight to the collider's size and center.
    /// </summary>
    public Bounds Bounds;

    public override void Setup(GameObject go, ItemDisplayData data)
    {
        var col = go.GetOrAddComponent<BoxCollider>();
        col.size = Bounds.size;
        col.center = Bounds.center;
    }

    public override void Teardown(GameObject go)
    {
        var col = go.GetComponent<BoxCollider>();
        if (col)
        {
            Object.Destroy(col);
        }
    }

    public override void SetEnabled(GameObject go, bool val)
    {
        BoxCollider col = go.GetComponent<BoxCollider>();
        if (col)
        {
            col.enabled = val;
        }
    }

    public override Bounds GetBounds(GameObject go)
    {
        BoxCollider col = go.GetComponent<BoxCollider>();
        if (col)
        {
            return col.bounds;
        }
        // A zero-size Bounds at the origin stands for no collider.
        return new Bounds();
    }
}
