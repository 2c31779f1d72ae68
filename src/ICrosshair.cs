/// <summary>
/// Every crosshair call takes the focused player's EntityReferenceCache as context.
/// </summary>
public interface ICrosshair
{
	// Token: 0x0600090A RID: 2314
	void UpdateCrosshair(EntityReferenceCache focusedPlayer);

	// Token: 0x0600090B RID: 2315
	void Activate(EntityReferenceCache focusedPlayer);

	// Token: 0x0600090C RID: 2316
	void Deactivate(EntityReferenceCache focusedPlayer);
}
