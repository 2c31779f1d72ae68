/// <summary>
/// Where a simple window is placed on screen.
/// </summary>
public enum SimpleWindowPlacementType
{
	None,
	SidebarLeft,
	SidebarRight,
	Floating,
	DynamicFloating,
	WorldEventPanel
}
