/*
 * Base for strategies that add, remove, toggle and measure a collider on an item object built from
 * its ItemDisplayData.
 */
using UnityEngine;

[SDKScript(Full = true)]
public abstract class ColliderBuilder
{
    public abstract void Setup(GameObject go, ItemDisplayData data);
    public abstract void Teardown(GameObject go);
    public abstract void SetEnabled(GameObject go, bool val);
    public abstract Bounds GetBounds(GameObject go);
}
