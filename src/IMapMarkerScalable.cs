/// <summary>
/// Map marker whose scale can be invalidated.
/// </summary>
public interface IMapMarkerScalable
{
	void InvalidateScale();
}
