// Stand-in for UnityEngine.Font, TextAsset, TextEditor and SortingLayer (Unity engine API): plain data; TextEditor.Copy keeps the text on an in-process clipboard.
namespace UnityEngine
{
	public sealed class Font : Object { }

	public class TextAsset : Object
	{
		public string text { get; } = "";
	}

	/// <summary>Copy goes to an in-process clipboard (no system clipboard here).</summary>
	public class TextEditor
	{
		internal static string Clipboard { get; private set; } = "";
		private int _selectStart, _selectEnd;
		public string text { get; set; } = "";
		public void SelectAll() { _selectStart = 0; _selectEnd = text.Length; }
		public void Copy() { if (_selectEnd > _selectStart) Clipboard = text.Substring(_selectStart, _selectEnd - _selectStart); }
	}

	public struct SortingLayer { }
}
