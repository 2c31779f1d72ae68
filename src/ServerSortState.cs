/// <summary>
/// Sort direction for a server list column, including off.
/// </summary>
public enum ServerSortState
{
	Off,
	Ascending,
	Descending
}
