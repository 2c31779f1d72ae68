/// <summary>
/// Shows the translated LabelKey text in the shared tooltip, placed 28 units below this element.
/// </summary>
public class MenuTooltipSimpleLabel : MenuTooltip
{
    [LocalizationKey]
    public string LabelKey = "UI/Server Browser/Featured Community Server";

    protected override void SetData()
    {
        Manager.SetPosition(transform.position.xy() + new UnityEngine.Vector2(0f, -28));
        Manager.SetString(LabelKey.TryTranslation());
    }
}
