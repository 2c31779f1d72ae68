/// <summary>
/// Draws a labelled GUI control for an object and returns the resulting object.
/// </summary>
public interface IEnumMask
{
	object DrawGUI(string label, object obj);
}
