/*
 * Shows one modal prompt for connection and error states. Setting State stores it and calls
 * Refresh, which opens or closes the panel and sets text, colour, button label, canvas alpha and
 * loading screen for that state. The public helpers store a message in PromptText before setting
 * State, because Refresh reads it. Game state changes are also watched, to show Connecting and to
 * close on ready. ClosePrompt disconnects, quits or hides depending on the current state.
 */
using System.Collections.Generic;

using Modding;

using UnityEngine;
using UnityEngine.UI;

public class PromptPanel : Singleton<PromptPanel>
{
  public enum PromptState
  {
    Hidden,
    Connecting,
    ConnectionFailed,
    ConnectionLost,
    Kicked,
    ServerFull,
    ServerVersionNonmatchedNewer,
    ServerVersionNonmatchedOlder,
    EACError,
    Info,
    ModsFailedToLoad
  }

  public Color ErrorTextColor;

  public Text MessageText;

  public Color NormalTextColor;

  public Button PanelButton;

  private string PromptText;

  public GameObject LoadScreenContainer;

  public List<GameObject> DisableWhileOpen = new List<GameObject>();

  public SimpleConstantRotation WheelRotateWhileOpen;

  private PromptState _state;

  /// <summary>
  /// The setter refreshes every time, even when the new value equals the old one.
  /// </summary>
  public PromptState State
  {
    get
    {
      return _state;
    }
    set
    {
      _state = value;
      this.Refresh();
    }
  }

  private CanvasGroup _canvasGroup;

  private bool _isInit;

  private Text _panelButtonText;

  private void Start()
  {
    State = PromptState.Hidden;

    GameManager manager = Singleton<GameManager>.Instance;
    // Delegate.Combine appends OnStateChange to the existing handlers instead of replacing them.
    manager.OnGameStateChange = System.Delegate.Combine(
        manager.OnGameStateChange, new GameManager.GameStateChangeEvent(OnStateChange)) as GameManager.GameStateChangeEvent;

    this.Refresh();
  }

  /// <summary>
  /// Connecting and EACInit both show the Connecting prompt. The ready states close the panel and
  /// loading screen without changing State.
  /// </summary>
  private void OnStateChange(EGameState oldState, EGameState newState)
  {
    if (newState == EGameState.Connecting)
    {
      State = PromptState.Connecting;
    }

    if (newState == EGameState.EACInit)
    {
      State = PromptState.Connecting;
    }
    else if (newState == EGameState.ClientReady || newState == EGameState.Ready)
    {
      // SetOpen(false) leaves _state untouched, so State can still read Connecting after this.
      SetOpen(false);
      LoadScreenContainer.SetActive(false);
    }
  }

  /// <summary>
  /// In Connecting it disconnects and then hides. In EACError it quits and returns without hiding.
  /// Every other state just hides.
  /// </summary>
  public void ClosePrompt()
  {
    if (State == PromptState.Connecting)
    {
      Singleton<GameManager>.Instance.Disconnect();
    }
    if (State == PromptState.EACError)
    {
      Application.Quit();
      return;
    }
    this.State = PromptState.Hidden;
  }

  /// <summary>
  /// Runs once, guarded by _isInit. Because Refresh calls it, a State set before Start still finds
  /// the button text and canvas group.
  /// </summary>
  private void Init()
  {
    if (_isInit)
    {
      return;
    }

    _panelButtonText = PanelButton.GetComponentInChildren<Text>();

    _canvasGroup = GetComponentInChildren<CanvasGroup>();

    _isInit = true;
  }

  /// <summary>
  /// Opening closes all other menu windows, and closing stops the wheel. DisableWhileOpen objects
  /// are inactive exactly while the panel is open.
  /// </summary>
  public void SetOpen(bool isOpen)
  {
    if (isOpen)
    {
      Singleton<UIFocusManager>.Instance.CloseAllMenuWindows();
    }
    else
    {
      this.WheelRotateWhileOpen.enabled = false;
    }
    foreach (GameObject obj in DisableWhileOpen)
    {
      obj.SetActive(!isOpen);
    }
  }

  private void Refresh()
  {
    Init();

    // The panel counts as open for every state except Hidden.
    this.SetOpen(this.State != PromptState.Hidden);
    // The wheel is stopped by default; only the Connecting case turns it back on.
    this.WheelRotateWhileOpen.enabled = false;

    switch (this.State)
    {
      case PromptState.ModsFailedToLoad:
      // Both states show PromptText in the normal colour with an OK button.
      case PromptState.Info:
        {
          _canvasGroup.alpha = 1f;
          MessageText.color = NormalTextColor;
          MessageText.text = PromptText;
          PanelButton.gameObject.SetActive(true);
          _panelButtonText.text = "UI/OK".TryTranslation().ToUpper();
          LoadScreenContainer.SetActive(false);
          break;
        }
      case PromptState.Connecting:
        {
          _canvasGroup.alpha = 0f; //there is no background image, so dont block it
          MessageText.color = NormalTextColor;
          MessageText.text = "UI/Connecting".TryTranslation().ToUpper();
          PanelButton.gameObject.SetActive(true);
          _panelButtonText.text = "UI/Cancel".TryTranslation().ToUpper();
          LoadScreenContainer.SetActive(true);
          this.WheelRotateWhileOpen.enabled = true;
          break;
        }
      case PromptState.ConnectionFailed:
        {
          _canvasGroup.alpha = 1f;
          MessageText.color = ErrorTextColor;
          MessageText.text = "UI/PromptPanel/Connection failed!".TryTranslation().ToUpper();
          PanelButton.gameObject.SetActive(true);
          _panelButtonText.text = "UI/OK".TryTranslation().ToUpper();
          LoadScreenContainer.SetActive(false);
          break;
        }
      case PromptState.ServerFull:
        {
          _canvasGroup.alpha = 1f;
          MessageText.color = NormalTextColor;
          MessageText.text = "UI/PromptPanel/Server Full".TryTranslation().ToUpper();
          PanelButton.gameObject.SetActive(true);
          _panelButtonText.text = "UI/OK".TryTranslation().ToUpper();
          LoadScreenContainer.SetActive(false);
          break;
        }
      case PromptState.ConnectionLost:
        {
          _canvasGroup.alpha = 1f;
          MessageText.color = ErrorTextColor;
          MessageText.text = "UI/PromptPanel/Lost Connection".TryTranslation().ToUpper();
          PanelButton.gameObject.SetActive(true);
          _panelButtonText.text = "UI/OK".TryTranslation().ToUpper();
          LoadScreenContainer.SetActive(false);
          break;
        }
      case PromptState.Kicked:
        {
          _canvasGroup.alpha = 1f;
          MessageText.color = ErrorTextColor;
          // Puts the translated heading and the kick reason on separate lines, then upper-cases
          // the whole message.
          MessageText.text = string.Format("{0}\n{1}", "UI/PromptPanel/Kicked from Server".TryTranslation(), PromptText).ToUpper();
          PanelButton.gameObject.SetActive(true);
          _panelButtonText.text = "UI/OK".TryTranslation().ToUpper();
          LoadScreenContainer.SetActive(false);
          break;
        }
      case PromptState.EACError:
        {
          _canvasGroup.alpha = 1f;
          MessageText.color = ErrorTextColor;
          // Keeps the loading container visible and labels the button quit, matching ClosePrompt,
          // which quits the application in this state.
          MessageText.text = ("EAC ERROR: " + PromptText).ToUpper();
          PanelButton.gameObject.SetActive(true);
          _panelButtonText.text = "UI/QUIT".TryTranslation().ToUpper();
          LoadScreenContainer.SetActive(true);
          break;
        }
      case PromptState.ServerVersionNonmatchedNewer:
        {
          _canvasGroup.alpha = 1f;
          MessageText.color = ErrorTextColor;
          // The version states show fixed translated text; the version string stored in PromptText
          // is not displayed.
          MessageText.text = "UI/PromptPanel/Couldn't Connect Version".TryTranslation().ToUpper();
          PanelButton.gameObject.SetActive(true);
          _panelButtonText.text = "UI/OK".TryTranslation().ToUpper();
          LoadScreenContainer.SetActive(false);
          break;
        }
      case PromptState.ServerVersionNonmatchedOlder:
        {
          _canvasGroup.alpha = 1f;
          MessageText.color = ErrorTextColor;
          MessageText.text = "UI/PromptPanel/UI/PromptPanel/Couldn't Connect Version Older".TryTranslation().ToUpper();
          PanelButton.gameObject.SetActive(true);
          _panelButtonText.text = "UI/OK".TryTranslation().ToUpper();
          LoadScreenContainer.SetActive(false);
          break;
        }
      // Hidden lands here.
      default:
        {
          // MessageText keeps its previous content; it is hidden only through the zero alpha.
          _canvasGroup.alpha = 0f;
          PanelButton.gameObject.SetActive(false);
          LoadScreenContainer.SetActive(false);
          break;
        }
    }
  }

  internal void Info(string text)
  {
    PromptText = text;
    State = PromptState.Info;
  }

  public void KickedFromServer(string reason)
  {
    PromptText = reason;
    State = PromptState.Kicked;
  }

  public void ServerVersionNewer(string yourVersion)
  {
    PromptText = yourVersion;
    State = PromptState.ServerVersionNonmatchedNewer;
  }

  public void ServerVersionOlder(string yourVersion)
  {
    PromptText = yourVersion;
    State = PromptState.ServerVersionNonmatchedOlder;
  }

  public void EACError(string error)
  {
    PromptText = error;
    State = PromptState.EACError;
  }

  public void ModsFailed()
  {
    // This message is a fixed English string and is not passed through translation.
    PromptText = "Mods failed to download, please try again!";
    State = PromptState.ModsFailedToLoad;
  }
}
