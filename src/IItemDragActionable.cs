/*
 * Base for item drag actions, saying whether the action runs on the server.
 */
using UnityEngine;

public interface IItemDragActionable
{
	bool ShouldExecuteOnServer();
}
