/// <summary>
/// Base crosshair profile: activating does nothing, and deactivating restores the manager's default
/// crosshair.
/// </summary>
public class CrosshairProfile : HurtDataBaseScriptableObject
{
	public virtual void Activate()
	{

	}

	public virtual void DeActivate()
	{
		Singleton<CrosshairManager>.Instance.ResetToDefault();
	}
}
