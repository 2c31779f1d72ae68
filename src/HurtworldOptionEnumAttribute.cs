/// <summary>
/// Tags an enum-typed options field; Reverse is a flag stored alongside the tab, category and
/// label.
/// </summary>
public class HurtworldOptionEnumAttribute : HurtworldOptionAttribute
{
	public HurtworldOptionEnumAttribute(EOptionsMenuTab tab, string category, string label, bool reverse) : base(tab, category, label)
	{
		this.Reverse = reverse;
	}

	public bool Reverse;
}
