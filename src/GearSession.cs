/// <summary>
/// Answers visual-override questions for one gear slot through the handler's storage config,
/// returning false when there is no config. VisualsOverridden is true only when the config names an
/// overriding slot (a non-negative index) and that slot holds gear.
/// </summary>
[SDKScript]
public class GearSession : SessionBase
{
	public int SlotNumber;

    public bool VisualsOverridden()
    {
    	var storageConfig = Handler.GetStorageConfig();

        if (storageConfig == null)
        {
            return false;
        }

        var overriddenBy = storageConfig.GetOverriddenBy(SlotNumber);

        if (overriddenBy < 0)
        {
            return false;
        }

        return Handler.GetGearInSlot(overriddenBy) != null;
    }

    public bool IsVisualOverride()
    {
        var storageConfig = Handler.RefCache.Storage.StorageConfig;

        if(storageConfig == null)
        {
            return false;
        }

        var slotConfig = storageConfig.GetSlot(SlotNumber);

        return slotConfig.IsVisualOverride;
    }
}
