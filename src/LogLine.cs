/// <summary>
/// Holds one line of text, which starts empty rather than null.
/// </summary>
public class LogLine
{
	public string Text = string.Empty;
}
