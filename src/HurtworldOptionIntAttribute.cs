/// <summary>
/// Tags an integer options field with Min and Max bounds, which default to the full int range.
/// </summary>
public class HurtworldOptionIntAttribute : HurtworldOptionAttribute
{
	public HurtworldOptionIntAttribute(EOptionsMenuTab tab, string category, string label, int min = -2147483648, int max = 2147483647) : base(tab, category, label)
	{
		this.Min = min;
		this.Max = max;
	}

	public int Min;

	public int Max;
}
