/// <summary>
/// Tags an options field with a tab, category and label and adds no further settings.
/// </summary>
public class HurtworldOptionLanguageAttribute : HurtworldOptionAttribute
{
	public HurtworldOptionLanguageAttribute(EOptionsMenuTab tab, string category, string label) : base(tab, category, label)
	{
	}
}
