/// <summary>
/// Six direction codes, valued 0 to 5 in the order Forward, Down, Back, Up, Left, Right.
/// </summary>
public enum EAdjacentListCodes
{
	Forward,
	Down,
	Back,
	Up,
	Left,
	Right
}
