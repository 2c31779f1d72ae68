/// <summary>
/// Draws a labelled GUI picker for an object.
/// </summary>
public interface IObjectPicker
{
	void DrawGUI(object obj, string label);
}
