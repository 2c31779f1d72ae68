using UnityEngine;

/// <summary>
/// Visualiser that, besides storing validity, enables ValidRenderers and disables InvalidRenderers
/// when valid, and the reverse when invalid.
/// </summary>
public class ConstructionPrefabVisualiserDrill : ConstructionPrefabVisualiser
{
	public Renderer[] ValidRenderers;
	
	public Renderer[] InvalidRenderers;

	public override void SetValid(bool valid)
	{
		base.SetValid(valid);
		for (int i = 0; i < this.InvalidRenderers.Length; i++)
		{
			this.InvalidRenderers[i].enabled = !this.LastValid;
		}
		for (int i = 0; i < this.ValidRenderers.Length; i++)
		{
			this.ValidRenderers[i].enabled = this.LastValid;
		}
	}
}
