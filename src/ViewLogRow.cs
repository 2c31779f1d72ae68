/// <summary>
/// One time-stamped row of the per-view network log (see ViewLogger).
/// </summary>
public class ViewLogRow
{
    public float CreateTime;
    public string Description;
}
