/// <summary>
/// Options menu tabs: graphics, sound and controls.
/// </summary>
public enum EOptionsMenuTab
{
    Graphics = 0,
    Sound = 1,
    Controls = 2,
}
