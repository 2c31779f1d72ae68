/// <summary>
/// Tags an options field with a tab, category and label and adds no settings of its own.
/// </summary>
public class HurtworldOptionDisplayIndexAttribute : HurtworldOptionAttribute
{
	public HurtworldOptionDisplayIndexAttribute(EOptionsMenuTab tab, string category, string label) : base(tab, category, label)
	{
	}
}
