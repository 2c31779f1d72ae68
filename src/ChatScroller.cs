/*
 * Drives the chat window's control strip. ShowButtons and HideButtons follow the window's open and
 * close events, switching the ToggleActivations objects and keeping CloseToggle on while the
 * window is closed. Scroll buttons nudge the window's scrollbar, and the options menu flips the
 * death and connection message flags on ChatManagerClient.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ChatScroller : SlowUpdater
{
	private ChatWindow _chatWindow;

	public float ScrollSpeed = 1f;

	public GameObject[] ToggleActivations = new GameObject[0];

	public RectTransform OptionsToggle;

	public Toggle CloseToggle;

	private HurtContextMenuManager.Menu _optionsMenu;

	public override void Start()
	{
		base.Start();
		_chatWindow = WindowManager.GetWindow<ChatWindow>(missingIsFine: false);
		_chatWindow.OnWindowOpened.AddListener(ShowButtons);
		_chatWindow.OnWindowClosed.AddListener(HideButtons);
	}

	private void ShowButtons()
	{
		CloseToggle.isOn = false;
		for (int i = 0; i < ToggleActivations.Length; i++)
		{
			ToggleActivations[i].SetActive(value: true);
		}
	}

	private void HideButtons()
	{
		CloseToggle.isOn = true;
		for (int i = 0; i < ToggleActivations.Length; i++)
		{
			ToggleActivations[i].SetActive(value: false);
		}
	}

	public void ScrollUp()
	{
		// The step is ScrollSpeed divided by the history count, capped at 40. At speed 1, 10
		// messages give a step of 0.1 and 100 messages give 0.025. An empty history divides by 0,
		// giving an infinite step that Unity's Scrollbar clamps to the end of its 0 to 1 range.
		_chatWindow.Scrollbar.value += ScrollSpeed * (1f / Mathf.Min(Singleton<ChatManagerClient>.Instance.ChatHistory.Count, 40));
	}

	public void ScrollDown()
	{
		_chatWindow.Scrollbar.value -= ScrollSpeed * (1f / Mathf.Min(Singleton<ChatManagerClient>.Instance.ChatHistory.Count, 40));
	}

	public void ScrollToBottom()
	{
		_chatWindow.Scrollbar.value = 0f;
	}

	public void ToggleOpen(bool value)
	{
		bool isOpen = _chatWindow.IsOpen;
		// CloseToggle is on while the window is closed, so a value of true means close. Nothing
		// happens when the value already matches the window, as after ShowButtons or HideButtons
		// set it.
		if (isOpen == value)
		{
			if (!value)
			{
				_chatWindow.Open();
			}
			else
			{
				_chatWindow.Close();
			}
		}
	}

	public void ShowContextMenu()
	{
		// Labels show each flag's state at the moment the menu is built. The actions flip the
		// ChatManagerClient properties, whose setters also save them to PlayerPrefs.
		HurtContextMenuManager.Menu menu = new HurtContextMenuManager.Menu();
		HurtContextMenuManager.Menu menu2 = menu;
		menu2.Items = new System.Collections.Generic.List<HurtContextMenuManager.Menu.MenuItem>
		{
			new HurtContextMenuManager.Menu.ActionMenuItem
			{
				Action = delegate
				{
					Singleton<ChatManagerClient>.Instance.DeathMessagesDisabled = !Singleton<ChatManagerClient>.Instance.DeathMessagesDisabled;
				},
				Name = (Singleton<ChatManagerClient>.Instance.DeathMessagesDisabled ? "☒ Death Messages" : "☑ Death Messages")
			},
			new HurtContextMenuManager.Menu.ActionMenuItem
			{
				Action = delegate
				{
					Singleton<ChatManagerClient>.Instance.ConnectionMessagesDisabled = !Singleton<ChatManagerClient>.Instance.ConnectionMessagesDisabled;
				},
				Name = (Singleton<ChatManagerClient>.Instance.ConnectionMessagesDisabled ? "☒ Connection Messages" : "☑ Connection Messages")
			}
		};
		_optionsMenu = menu;
		Singleton<HurtContextMenuManager>.Instance.ShowMenu(OptionsToggle.position, _optionsMenu);
	}
}
