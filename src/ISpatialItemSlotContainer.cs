/// <summary>
/// Looks up a slot by Coord.
/// </summary>
public interface ISpatialItemSlotContainer
{
	BaseSlot GetSlot(Coord slot);
}
