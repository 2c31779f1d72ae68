/// <summary>
/// Sizes shared by structure placement code.
/// </summary>
public static class StructureConstants
{
	/// <summary>
	/// Half the edge of one attachment grid cell (ConstructionUtilities.GetCell quantizes to
	/// GRID_SIZE), e.g. 0.125 for the 0.25 grid.
	/// </summary>
	public const float STRUCTURECELL_HALF = ConstructionUtilities.GRID_SIZE * 0.5f;
}
