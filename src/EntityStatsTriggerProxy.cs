using UnityEngine;

public class EntityStatsTriggerProxy : HurtMonoBehavior
{
    public EntityStats Stats;

    /// <summary>
    /// Keeps a reference assigned in the editor. It is tested with != null, since the ?? operator
    /// bypasses Unity's null check on destroyed objects.
    /// </summary>
    public void Awake()
    {
        // Attempt find
        Stats = Stats != null ? Stats : transform.GetComponentInAncestors<EntityStats>();
    }
}
