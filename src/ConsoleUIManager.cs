/*
 * Shows a drop-down debug console that a bound "Debug" input toggles open and closed. Each Think
 * copies newly logged lines from the shared ConsoleManager log into a size-capped text buffer and
 * displays it. On Enter, the typed line is stored in a command history, split into commands and
 * sent to ConsoleManager. The arrow keys then move through the stored lines. Focus is never taken
 * straight away: TakeFocus and SubmitCommand only raise _pendingFocus, and the next Think
 * activates the input field.
 */
using System;
using System.Text;
using NodeCanvas.Framework;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[SDKScript(Exclude = true)]
public class ConsoleUIManager : SimpleWindow<ConsoleUIManager>
{
    public InputField       InputField;
    public Text             TextOutput; 
    public GameObject       Wrapper;
    public float            ConsoleHeight = 200f;

    /// <summary>
    /// Holds the displayed console text. It grows as lines are appended and is trimmed from the
    /// front once it passes 5000 characters.
    /// </summary>
    private StringBuilder                   _consoleBuilder;
    /// <summary>
    /// Sequence time of the last log line copied into _consoleBuilder, compared against the log's
    /// HeadTime to find new lines.
    /// </summary>
    private int                             _currentLogLine;
    /// <summary>
    /// Index of the next history slot to write, so it is one past the newest stored command.
    /// </summary>
    private int                             _headCommandIndex;
    private readonly HistoryBufferSeq<LogLine>             _commandHistory = new HistoryBufferSeq<LogLine>(50);
    /// <summary>
    /// Ranges from 0 to _headCommandIndex. It equals _headCommandIndex when no stored command is
    /// selected and the input is blank.
    /// </summary>
    private int                             _commandHistorySelectionIndex;
    private RectTransform                   _wrapperTransform;
    private InputBinding _openConsoleBinding;

    protected override void Awake()
    {
        base.Awake();

        _openConsoleBinding = new InputBinding(
            "Debug", OnDebugInputEvent);
        InputUtilites.SetupBinding(_openConsoleBinding);
        
        // Replaces the inspector value with the configured value, falling back to 200.
        ConsoleHeight = ConfigurationManager.GetFloat("ConsoleHeight", 200f);

        _consoleBuilder = new StringBuilder(30000);
        _wrapperTransform = Wrapper.GetComponent<RectTransform>();
    }

    public void FetchNewLines()
    {
        var lines = Singleton<ConsoleManager>.Instance.LogLines;
        // Nothing new has been logged since the last fetch.
        if (_currentLogLine == lines.HeadTime)
        {
            return;
        }

        var minLine = lines.GetMinTime();
        // If the log has already dropped the lines after _currentLogLine, skip ahead to the oldest
        // line it still holds. The loop below increments before reading, so it starts at
        // minLine+1.
        if (_currentLogLine <= minLine)
        {
            _currentLogLine = minLine+1;
        }
        
        // Copies each time after _currentLogLine up to and including HeadTime.
        while (_currentLogLine < lines.HeadTime)
        {
            _currentLogLine++;
            var line = lines.GetTime(_currentLogLine);
            // A "." line is appended without a newline, so consecutive dots build up on one line.
            if (line.Text == ".")
            {
                _consoleBuilder.Append(line.Text);
            }
            else
            {
                _consoleBuilder.AppendLine(line.Text);
            }
        }

        // Caps the buffer by keeping only the newest 4000 characters. For example, a length of
        // 5200 removes 1200 characters from the front.
        if (_consoleBuilder.Length > 5000)
        {
            _consoleBuilder.Remove(0, _consoleBuilder.Length - 4000);
        }
        
        var line2                  = _consoleBuilder.ToString();
        var firstEndColorIndex   = line2.IndexOf("</color>", StringComparison.InvariantCulture);
        var firstBeginColorIndex = line2.IndexOf("<color", StringComparison.InvariantCulture);
        // If a "</color>" appears before any "<color" tag, as when trimming cut off the opening
        // tag, a white opening tag is prepended so the rich-text tags pair up again.
        if (firstEndColorIndex != -1)
        {
            if (firstBeginColorIndex == -1 || firstBeginColorIndex > firstEndColorIndex)
            {
                line2 = "<color=white>" + line2;
            }
        }

        TextOutput.text = line2;
    }

    private void OnDebugInputEvent(InputActionEventData inputActionEventData)
    {
        if (IsOpen)
        {
            Close();
        }
        else
        {
            Open();
        }
    }
    
    private void SubmitCommand()
    {
        if (!IsOpen)
            return;
        
        var value = InputField.text;
        // Stores the raw line at the head slot and advances the head, before splitting, so the
        // whole line is recalled later.
        _commandHistory.GetForSave(_headCommandIndex++).Data.Text = value;
        // Semicolons separate several commands, which run in order. Empty pieces, as from "a;;b",
        // are passed on as well.
        var cmds = value.Split(';');
        foreach (var cmd in cmds)
        {
            Singleton<ConsoleManager>.Instance.ExecuteCommand(cmd);
        }

        // Resets browsing so the next arrow press starts from the newest command.
        _commandHistorySelectionIndex = _headCommandIndex;
        InputField.text = string.Empty;
        
        Singleton<EventSystemManager>.Instance.SetActive(true);
        // Refocus is deferred to the next Think, which reactivates the input field.
        _pendingFocus = true;
    }
 
    private bool _pendingFocus;

    private void TakeFocus()
    {
        _pendingFocus = true;
    }

    /// <summary>
    /// Reports input as locked only while the event system is enabled and the console's input field
    /// is the selected object.
    /// </summary>
    public override bool ShouldLockInput()
    {
        var es = Singleton<EventSystemManager>.Instance.EventSystem;
        if (es.enabled && es.currentSelectedGameObject == InputField.gameObject)
        {
            return true;
        }

        return false;
    }

    private void LoseFocus()
    {
        if(InputField)
        InputField.DeactivateInputField();
    }

    public override void Think()
    {
        // Nothing runs until a GameManager instance exists.
        if (!Singleton<GameManager>.HasInstance())
            return;
        
        if (_pendingFocus)
        {
            InputField.ActivateInputField();
            _pendingFocus = false;
        }
        
        FetchNewLines();
        // Applies ConsoleHeight before the clamp below, so a clamped height shows from the next
        // Think.
        _wrapperTransform.sizeDelta = new Vector2(_wrapperTransform.sizeDelta.x, ConsoleHeight);

        // Keeps the console at least 10 pixels shorter than the screen.
        if (ConsoleHeight > Screen.height - 10)
        {
            ConsoleHeight = Screen.height - 10;
        }

        if (Input.GetKeyDown(KeyCode.DownArrow))
        {
            // Down moves toward newer commands and Up toward older ones. Only one of Down, Up or
            // Enter is handled per frame.
            GetPreviousOldCommand();
        }
        else if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            GetNextOldCommand();
        }
        else if (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return))
        {
            SubmitCommand();
        }
    }

    protected override void OnClose()
    {
        LoseFocus();
    }

    protected override void OnOpen()
    {
        TakeFocus();
    }

    /// <summary>
    /// Steps to the older stored command, stopping at index 0.
    /// </summary>
    public void GetNextOldCommand()
    {
        _commandHistorySelectionIndex = Mathf.Max(_commandHistorySelectionIndex-1, 0);
        WriteOldCommandToBuffer();
    }

    /// <summary>
    /// Steps toward the newer end. Reaching _headCommandIndex clears the field.
    /// </summary>
    public void GetPreviousOldCommand()
    {
        _commandHistorySelectionIndex =
            Mathf.Min(_commandHistorySelectionIndex+1, _headCommandIndex);
        WriteOldCommandToBuffer();
    }

    private void WriteOldCommandToBuffer()
    {
        if (_commandHistorySelectionIndex == _headCommandIndex)
        {
            InputField.text = string.Empty;
        }
        else
        {
            InputField.text = _commandHistory.GetTime(_commandHistorySelectionIndex).Text;
            // Puts the caret after the recalled text.
            InputField.caretPosition = InputField.text.Length;
        }
    }

    public void OnDestroy()
    {
        // Unregisters the binding that Awake set up.
        InputUtilites.TeardownBinding(_openConsoleBinding);
    }
    
    public override void OnDisable()
    {
        base.OnDisable();
        // Closes the console whenever the component is disabled.
        Close();
    }
}
