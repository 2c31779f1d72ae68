/// <summary>
/// Callbacks for a cell leaving a group and before and after joining one.
/// </summary>
public interface IJoinCellsCallbacks
{
	void OnAfterLeavingGroup(int cell);

	void OnBeforeJoinGroup(int cell);

	void OnAfterJoinGroup(int cell);
}
