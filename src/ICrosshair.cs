/// <summary>
/// Crosshair driven by a focused player's entity cache through activate, update and deactivate
/// calls.
/// </summary>
public interface ICrosshair
{
	void UpdateCrosshair(EntityReferenceCache focusedPlayer);

	void Activate(EntityReferenceCache focusedPlayer);

	void Deactivate(EntityReferenceCache focusedPlayer);
}
