// Token: 0x020004E0 RID: 1248
public interface IMapMarkerScalable
{
	// Token: 0x06001EA8 RID: 7848
	void InvalidateScale();
}
