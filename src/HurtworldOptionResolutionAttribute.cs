/// <summary>
/// Tags an options field with a tab, category and label and adds no further settings.
/// </summary>
public class HurtworldOptionResolutionAttribute : HurtworldOptionAttribute
{
	public HurtworldOptionResolutionAttribute(EOptionsMenuTab tab, string category, string label) : base(tab, category, label)
	{
	}
}
