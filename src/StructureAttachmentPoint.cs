/// <summary>
/// Holds a structure, a rotation key and a byte count, with Threshold 8.
/// </summary>
[SDKScript]
public class StructureAttachmentPoint
{
    public IStructureManager Structure;
    public sbyte RotationKey;
    public byte Count;

    public const byte Threshold = 8;
}
