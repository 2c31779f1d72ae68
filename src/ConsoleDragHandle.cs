/*
 * A drag handle that resizes the console from its top edge and saves the height to configuration
 * on each drag event.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ConsoleDragHandle : HurtMonoBehavior, IDragHandler, IPointerEnterHandler, IPointerExitHandler
{
	private ConsoleUIManager _console;

	public Vector3 MousePos;

	public void Start()
	{
		_console = WindowManager.GetWindow<ConsoleUIManager>(false);
	}

	public void OnDrag(PointerEventData data)
	{
		// The height is screen height minus pointer y. On a 1080-pixel screen, y must lie between
		// 8 and 810, which gives heights between 270 and 1072.
		if (data.position.y < (float)Screen.height * 0.75f && data.position.y > 8f)
		{
			_console.ConsoleHeight = (float)Screen.height - data.position.y;
			ConfigurationManager.SetFloat("ConsoleHeight", _console.ConsoleHeight);
		}
	}

	public void OnPointerEnter(PointerEventData data)
	{
	}

	public void OnPointerExit(PointerEventData data)
	{
	}
}
