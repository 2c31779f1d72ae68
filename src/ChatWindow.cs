/*
 * Shows the client's chat history as a pooled list of rows and lets the player type and send chat
 * lines. The window opens when the game state becomes ClientPlaying and closes on any other state.
 * The TextChat input either starts typing or sends the typed line. ChatManagerClient's OnChange
 * calls TextChanged, which rebuilds the rows from the history; while the view is scrolled up, that
 * rebuild is deferred and Think retries it each frame. Think also runs the fade: new text keeps
 * the window opaque for a while before it fades to zero, and typing ends once selection leaves the
 * window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Candlelight.UI;
using Rewired;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[SDKScriptAttribute(Exclude = true)]
public class ChatWindow : SimpleWindow<ChatWindow>, IPointerEnterHandler, IPointerExitHandler
{
	/// <summary>
	/// TextChanged compares the count before placing a row, so a rebuild shows up to 41 rows before
	/// it breaks.
	/// </summary>
	public const int ChatWindowMessageLimit = 40;

	/// <summary>
	/// Rows are reused by index on each rebuild; rows beyond the current count are deactivated, not
	/// destroyed.
	/// </summary>
	private List<ChatWindowMessage> _messagePrefabs = new List<ChatWindowMessage>();

	public ChatWindowMessage MessagePrefab;

	public InputField ChatInput;

	public RectTransform MessageContainer;

	public Scrollbar Scrollbar;

	public CanvasGroup ChatWindowGroup;

	public float FadeAlpha = 0.5f;

	public float FadeStartTimeout = 10f;

	public float FadeTime = 1f;

	/// <summary>
	/// Seconds left before the window is fully faded. Values above FadeTime keep it opaque, and the
	/// last FadeTime seconds fade it linearly.
	/// </summary>
	private float _fadeTimer;

	public RectTransform MinimiseChatButton;

	/// <summary>
	/// Seconds since StartChatting. SubmitCommand ignores a submit within 0.2 s, and Think only
	/// auto-stops typing after 0.25 s.
	/// </summary>
	private float _openTimer;

	private InputBinding _chatBinding;

	/// <summary>
	/// Set when a rebuild was skipped because the history is scrolled up; Think calls TextChanged
	/// every frame while it stays set.
	/// </summary>
	private bool _dirty;

	private bool _mouseIsOver;

	public bool IsChatting;

    public override bool HasFocus()
    {
        return IsChatting;
    }

    protected override void Awake()
	{
		base.Awake();
		GameManager instance = Singleton<GameManager>.Instance;
		// Delegate.Combine keeps any handlers already on OnGameStateChange.
		instance.OnGameStateChange = (GameManager.GameStateChangeEvent)Delegate.Combine(instance.OnGameStateChange, new GameManager.GameStateChangeEvent(OnGameStateChange));
	}

	private void OnGameStateChange(EGameState oldState, EGameState newState)
	{
		if (newState == EGameState.ClientPlaying)
		{
			Open();
		}
		else
		{
			Close();
		}
	}

	protected override void InitialiseInternal()
	{
		ChatWindowGroup.alpha = 0f;
		_fadeTimer = 0f;
		Singleton<ChatManagerClient>.Instance.OnChange.AddListener(TextChanged);
		// A TextChat press calls OnSubmitPressed, which starts typing or sends depending on
		// IsChatting.
		_chatBinding = new InputBinding("TextChat", OnSubmitPressed);
		InputUtilites.SetupBinding(_chatBinding);
	}

	private void OnSubmitPressed(InputActionEventData inputActionEventData)
	{
		if (IsOpen)
		{
			// While the console has focus, the press is left to it and chat does nothing.
			var window = WindowManager.GetWindow<ConsoleUIManager>(false);
			if (window.HasFocus())
			{
				return;
			}
			ConsoleUIManager consoleWindow = WindowManager.GetWindow<ConsoleUIManager>(false);
			if (!consoleWindow.HasFocus())
			{
				if (IsChatting)
				{
					SubmitCommand();
				}
				else
				{
					StartChatting();
				}
			}
		}
	}

	private void TextChanged()
	{
		List<IChatMessage> chatHistory = Singleton<ChatManagerClient>.Instance.ChatHistory;
		// A rebuild reorders the rows, so it is deferred through _dirty while the scrollbar is
		// above 0.1 and there are more than five messages. SubmitCommand resets the scrollbar to
		// 0, which lets the next pass go through.
		if (Scrollbar.value > 0.1f && chatHistory.Count > 5)
		{
			_dirty = true;
			return;
		}
		_dirty = false;
		int shownCount = 0;
        // Walks from newest to oldest and moves each row to first sibling, so the oldest shown row
        // ends at the top: for history A,B,C, C is placed first, then B before it, then A, giving
        // A,B,C. Muted players' chat is skipped, as are connection, disconnection and death
        // messages when those are disabled; skipped entries do not count toward the limit.
        for (int historyIndex = chatHistory.Count - 1; historyIndex >= 0; historyIndex--)
			if (chatHistory[historyIndex] is PlayerChatMessage && Singleton<ChatManagerClient>.Instance.IsMuted(((PlayerChatMessage)chatHistory[historyIndex]).SteamID))
			{
				continue;
            }
            else if (Singleton<ChatManagerClient>.Instance.ConnectionMessagesDisabled && (chatHistory[historyIndex] is PlayerConnectionMessage || chatHistory[historyIndex] is PlayerDisconnectionMessage))
			{
				continue;
            }
            else if (Singleton<ChatManagerClient>.Instance.DeathMessagesDisabled && chatHistory[historyIndex] is PlayerDeathMessage)

			{
				continue;
            }
            else
			{
				if (shownCount > ChatWindowMessageLimit)
				{
					break;
                }
                else
				{
					ChatWindowMessage chatWindowMessage;
					// The pool grows only when more rows are needed than have ever been created.
					if (_messagePrefabs.Count <= shownCount)
					{
						chatWindowMessage = Instantiate(MessagePrefab);
						_messagePrefabs.Add(chatWindowMessage);
                    }
                    else
					{
						chatWindowMessage = _messagePrefabs[shownCount];
					}

					shownCount++;
					chatWindowMessage.gameObject.SetActive(true);
					chatWindowMessage.transform.SetParent(MessageContainer);
					chatWindowMessage.transform.SetAsFirstSibling();
					chatWindowMessage.SetData(chatHistory[historyIndex]);
				}
			}
		// Hides pooled rows left over from an earlier, longer rebuild.
		for (int i = shownCount; i < _messagePrefabs.Count; i++)
		{
			_messagePrefabs[i].gameObject.SetActive(false);
		}
		// With the defaults of 10 and 1, new text stays opaque for 9 s and then fades over 1 s.
		_fadeTimer = FadeStartTimeout;
	}

	private void SubmitCommand()
	{
		// Drops a submit outside ClientPlaying, while closed, or within 0.2 s of StartChatting.
		if (Singleton<GameManager>.Instance.GameState != EGameState.ClientPlaying || !IsOpen || !(_openTimer >= 0.2f))
		{
			return;
		}
		Scrollbar.value = 0f;
		var window = WindowManager.GetWindow<ConsoleUIManager>(false);
		if (window.HasFocus())
		{
			return;
		}
		string text = ChatInput.text;
		Singleton<ChatManagerClient>.Instance.SendPlayerMessage(text);
		// Clears the field and leaves typing mode, so the next TextChat press starts a new line.
		ChatInput.text = string.Empty;
		StopChatting();
	}

	public void TakeFocus()
	{
		IsChatting = true;
		Singleton<EventSystemManager>.Instance.SetActive(true);
		// Invoke finds ActivateField by its name, so renaming that method stops the field from
		// activating. The 0.1 s delay runs the activation after the event system has been switched
		// on.
		Invoke("ActivateField", 0.1f);
	}

	private void ActivateField()
	{
		ChatInput.ActivateInputField();
	}

	private void LoseFocus()
	{
		IsChatting = false;
		_mouseIsOver = false;
		ChatInput.DeactivateInputField();
	}

	public void StopChatting()
	{
		if (!IsChatting)
		{
			return;
		}
		LoseFocus();
	}

	public void StartChatting()
	{
		if (!IsOpen)
		{
			Open();
		}
		// Forces full opacity at once; after that, Think overwrites the alpha every frame during
		// ClientPlaying.
		ChatWindowGroup.alpha = 1f;
		TakeFocus();
		_openTimer = 0f;
	}

	public override bool ShouldLockInput()
	{
		return IsChatting;
	}

	public override void Think()
	{
		if (MinimiseChatButton != null)
		{
			// The layout is reapplied every frame: a 15x15 button anchored to the bottom-right
			// corner, offset 5 left and 4 up.
			MinimiseChatButton.sizeDelta = Vector2.one * 15f;
			MinimiseChatButton.anchorMin = new Vector2(1f, 0f);
			MinimiseChatButton.anchorMax = new Vector2(1f, 0f);
			MinimiseChatButton.anchoredPosition = new Vector2(-5f, 4f);
		}
		else
		{
			Debug.LogWarning("You should assign the MinimiseChatButton on the ChatWindow");

        }
        if (Singleton<GameManager>.Instance.GameState != EGameState.ClientPlaying)
		{
			return;
		}

		// Null when there is no EventSystem, which counts as focus having left the chat.
		GameObject selected = (!(Singleton<EventSystemManager>.Instance.EventSystem != null)) ? null : Singleton<EventSystemManager>.Instance.EventSystem.currentSelectedGameObject;
		// Typing stops once selection is off this window and its children, the pointer is not over
		// it, and more than 0.25 s has passed since StartChatting.
		if (!_mouseIsOver && _openTimer > 0.25f && IsChatting && (selected == null || (selected != base.gameObject && !selected.transform.IsChildOf(base.transform))))
		{
			StopChatting();
		}
		if (_dirty)
		{
			TextChanged();
		}
		bool uiFocused = Singleton<UIFocusManager>.Instance.UIFocused;
		_openTimer += Time.deltaTime;
		if (uiFocused)
		{
			// UI focus holds the timer at FadeTime or more, which keeps alpha at 1.
			_fadeTimer = Mathf.Max(_fadeTimer, FadeTime);
		}
		_fadeTimer -= Time.deltaTime;
		_fadeTimer = Mathf.Max(0f, _fadeTimer);
		// With FadeTime 1: a timer of 0.5 gives alpha 0.5, a timer of 0 gives 0, and anything
		// above 1 gives 1.
		float alpha = (uiFocused || _fadeTimer > FadeTime) ? 1f : ((!(_fadeTimer <= 0f)) ? Mathf.InverseLerp(0f, FadeTime, _fadeTimer) : 0f);
		ChatWindowGroup.alpha = alpha;
	}

	public void OnDestroy()
	{
		// Teardown is skipped once the GameManager is gone, and teardown errors are swallowed so
		// destruction can finish.
		if (!Singleton<GameManager>.HasInstance())
		{
			return;
		}
		try
		{
			InputUtilites.TeardownBinding(_chatBinding);
		}
		catch (Exception)
		{
		}
	}

	protected override void OnOpen()
	{
		// Rebuilds the rows every time the window opens.
		TextChanged();
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		// While the pointer hovers, Think does not end typing mode.
		_mouseIsOver = true;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		_mouseIsOver = false;
	}
}
