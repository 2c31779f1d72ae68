/// <summary>
/// Marks the component that draws a structure (the runtime StructureRenderer or its editor
/// counterpart).
/// </summary>
public interface IStructureRenderer
{
}
