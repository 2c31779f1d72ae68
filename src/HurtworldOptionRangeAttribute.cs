/// <summary>
/// Tags a numeric options field with float Min and Max bounds; OptionsConfiguration.ValidateOptions
/// clamps such fields into that range. UseInt is stored alongside.
/// </summary>
public class HurtworldOptionRangeAttribute : HurtworldOptionAttribute
{
	public HurtworldOptionRangeAttribute(EOptionsMenuTab tab, string category, string label, float min, float max, bool useInt = true) : base(tab, category, label)
	{
		this.UseInt = useInt;
		this.Min = min;
		this.Max = max;
	}

	public bool UseInt;

	public float Min;

	public float Max;
}
