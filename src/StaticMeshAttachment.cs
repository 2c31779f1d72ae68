/// <summary>
/// Mesh attachment tied to a single bone by index, without per-vertex weights.
/// </summary>
public class StaticMeshAttachment : MeshAttachment
{
    public int BoneIndex;

}
