using UnityEngine;

public class EntityStatsTriggerProxy : HurtMonoBehavior
{
    public EntityStats Stats;

    /// <summary>
    /// Keeps a reference assigned in the editor. The ?? operator bypasses Unity's null check on
    /// destroyed objects.
    /// </summary>
    public void Awake()
    {
        // Attempt find
        Stats = Stats ?? transform.GetComponentInAncestors<EntityStats>();
    }
}
