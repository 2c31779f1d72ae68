/// <summary>
/// Marks the component that holds a structure's colliders.
/// </summary>
public interface IStructureCollider
{
}
