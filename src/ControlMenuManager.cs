/*
 * Builds and runs the key-rebinding part of the controls menu on top of Rewired. Init takes the
 * action list, and Load reads the current player's first keyboard and mouse maps and input
 * behavior. Load then fills the sensitivity slider and invert-Y toggle and gives each
 * user-assignable button action a pooled OptionsControlAssigner row. When a row asks to rebind,
 * Update shows a countdown and polls keyboard and mouse for the first pressed button, storing it
 * on that row as a pending ElementAssignment. Apply, only when something was marked dirty, writes
 * pending rows into the maps and saves behavior and maps as XML through ConfigurationManager;
 * ResetControls deletes those keys and reloads defaults.
 */
using System.Collections.Generic;
using System.Linq;
using NSpeex;
using Rewired;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Debug = UnityEngine.Debug;

public class ControlMenuManager : HurtMonoBehavior
{
    public Transform ControlAssignContainer;
    public GameObject ControlAssignPrefab;
    public GameObject InputListenerPrompt;
    public Text ListenerCountDown;
    /// <summary>
    /// True while Update polls for a new binding; OptionsControlAssigner also reads it to refuse
    /// starting a second listen while one is running.
    /// </summary>
    public bool ListeningForMapping;
    public SimpleSliderSync MouseSensitivitySlider;
    public CustomToggle InvertYToggle;

    /// <summary>
    /// Filled by Init; Load walks this list, so Init must run before Load or ResetControls.
    /// </summary>
    private List<InputAction> _actions;

    /// <summary>
    /// Row pool: rows are hidden when not needed rather than destroyed, and reused on the next
    /// Load.
    /// </summary>
    private List<OptionsControlAssigner> _assigners;
    /// <summary>
    /// Row that receives the next polled key or button, set by StartListeningForNewMapping.
    /// </summary>
    private OptionsControlAssigner _currentAssigner;
    private Player _currentControlPlayer;
    private InputBehavior _currentInputBehavior;
    /// <summary>
    /// First keyboard map from the player's save data; Apply edits and serializes this instance.
    /// </summary>
    private KeyboardMap _keyboardMap;
    private MouseMap _mouseMap;

    /// <summary>
    /// Seconds left before the prompt gives up; StartListeningForNewMapping sets it to 5.
    /// </summary>
    private float _promptTime;

    /// <summary>
    /// Raised by SetDirty from the slider, the toggle, new bindings and cleared rows; Apply returns
    /// at once while it is false.
    /// </summary>
    private bool _isDirty = false;

    private void Start()
    {
        // Any change to sensitivity or inversion marks the menu dirty so Apply will persist it.
        MouseSensitivitySlider.OnValueChanged.AddListener(SetDirty);
        InvertYToggle.onValueChanged.AddListener((x) => SetDirty());
    }

    //Clears controls manager and repopulates with already loaded player's data
    public void Init()
    {
        _actions = ReInput.mapping.Actions.ToList();

        Load();
        // Cleared after Load, since Load setting the toggle and slider may fire their change
        // listeners; opening the menu alone therefore does not count as a change.
        _isDirty = false;
    }

    private void Load()
    {
        if (_assigners == null) _assigners = new List<OptionsControlAssigner>();

        _currentControlPlayer = Singleton<GameManager>.Instance.CurrentPlayerInput;
        // Only the first keyboard map and first mouse map in the save data are edited here.
        _keyboardMap = _currentControlPlayer.GetSaveData(true).keyboardMapSaveData[0].keyboardMap;
        _mouseMap = _currentControlPlayer.GetSaveData(true).mouseMapSaveData[0].GetMap<MouseMap>();
        _currentInputBehavior = ReInput.mapping.GetInputBehavior(0,0);

        // Sensitivity is stored as slider squared over 900, so the slider shows its inverse:
        // stored 1 gives sqrt(900) = 30, and Apply turns 30 back into 30 * 30 / 900 = 1.
        MouseSensitivitySlider.Value = Mathf.Sqrt(_currentInputBehavior.mouseXYAxisSensitivity * 900);

        InvertYToggle.isOn = GetYInversion();

        // Counts visible rows and is also the pool index of the next row to use, keeping visible
        // rows at the start of the pool.
        var shownCount = 0;
        for (var actionIndex = 0; actionIndex < _actions.Count; actionIndex++)
        {
            var currentAction = _actions[actionIndex];
            if(currentAction == null)
            {
                Debug.LogError("Action was null!");
                // A null action stops the whole fill here, so the loop that hides leftover rows
                // does not run.
                return;
            }

            // Axes and actions not marked user-assignable get no row.
            if (currentAction.type == InputActionType.Axis ||
                !currentAction.userAssignable)
            {
                continue;
            }

            OptionsControlAssigner assigner;

            if (actionIndex >= _assigners.Count)
            {
                // Grows the pool with one new prefab instance placed under the container.
                var assignerGo = Instantiate(ControlAssignPrefab);
                assignerGo.transform.SetParent(ControlAssignContainer);
                assigner = assignerGo.GetComponent<OptionsControlAssigner>();
                _assigners.Add(assigner);
            }

            assigner = _assigners[shownCount];
            assigner.gameObject.SetActive(true);
            assigner.Manager = this;
            // Keyboard map if it has an element for this action, else the mouse map, else null.
            assigner.Map = FindMap(currentAction.id);

            shownCount++;

            // SetData clears any pending override and looks up the action's current element map.
            assigner.SetData(currentAction.descriptiveName, currentAction);
        }

        // Hides pool rows beyond those used this time.
        for(var assignerIndex = shownCount; assignerIndex < _assigners.Count; assignerIndex++)
        {
            _assigners[assignerIndex].gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        if (ListeningForMapping)
        {
            InputListenerPrompt.SetActive(true);

            // Counts down by frame time; e.g. 4.2 seconds left shows "5" and 0.3 shows "1" because
            // of the ceiling.
            _promptTime -= Time.deltaTime;

            ListenerCountDown.text = Mathf.CeilToInt(_promptTime).ToString();

            var keyboardPollResult = Singleton<GameManager>.Instance.CurrentPlayerInput.controllers.Keyboard
                .PollForFirstKey();

            if (keyboardPollResult.success)
            {
                ElementAssignment result;
                // With no existing element map a plain assignment is built; otherwise the existing
                // element map id is passed so the assignment targets that entry.
                if (_currentAssigner.ActionElementMap == null)
                {
                    result = new ElementAssignment(
                        ControllerType.Keyboard,
                        ControllerElementType.Button,
                        keyboardPollResult.elementIdentifierId,
                        AxisRange.Full,
                        keyboardPollResult.keyboardKey,
                        ModifierKeyFlags.None,
                        _currentAssigner.Action,
                        Pole.Positive,
                        false);
                }
                else
                {
                    result = new ElementAssignment(
                        ControllerType.Keyboard,
                        ControllerElementType.Button,
                        keyboardPollResult.elementIdentifierId,
                        AxisRange.Full,
                        keyboardPollResult.keyboardKey,
                        ModifierKeyFlags.None,
                        _currentAssigner.Action,
                        Pole.Positive,
                        false,
                        _currentAssigner.ActionElementMap.id);
                }

                // Override is the name the row displays until Apply; MapOverride records which
                // device's map gets the new element.
                _currentAssigner.Override = keyboardPollResult.elementIdentifierName;
                _currentAssigner.MapOverride = _keyboardMap;

                StopListeningForNewMapping(result);
                SetDirty();
            }

            var mousePollResult = Singleton<GameManager>.Instance.CurrentPlayerInput.controllers.Mouse
                .PollForFirstButton();

            // Same as the keyboard branch but builds a mouse button assignment and targets the
            // mouse map.
            if (mousePollResult.success)
            {
                ElementAssignment result;
                if (_currentAssigner.ActionElementMap == null)
                {
                    result = new ElementAssignment(
                        ControllerType.Mouse,
                        ControllerElementType.Button,
                        mousePollResult.elementIdentifierId,
                        AxisRange.Full,
                        mousePollResult.keyboardKey,
                        ModifierKeyFlags.None,
                        _currentAssigner.Action,
                        Pole.Positive,
                        false);
                }
                else
                {
                    result = new ElementAssignment(
                        ControllerType.Mouse,
                        ControllerElementType.Button,
                        mousePollResult.elementIdentifierId,
                        AxisRange.Full,
                        mousePollResult.keyboardKey,
                        ModifierKeyFlags.None,
                        _currentAssigner.Action,
                        Pole.Positive,
                        false,
                        _currentAssigner.ActionElementMap.id);
                }

                _currentAssigner.Override = mousePollResult.elementIdentifierName;
                _currentAssigner.MapOverride = _mouseMap;

                StopListeningForNewMapping(result);
                SetDirty();
            }

            // On timeout, listening stops without storing anything, so the row keeps its previous
            // binding.
            if (_promptTime < 0)
            {
                StopListeningForNewMapping();
            }
        }
        else
        {
            InputListenerPrompt.SetActive(false);
        }
    }

    /// <summary>
    /// Tells which of the two edited maps currently holds an element for the action id, checking
    /// keyboard before mouse; null means the action is unbound on both.
    /// </summary>
    private ControllerMap FindMap(int id)
    {
        //Find map for this action
        ActionElementMap elementMap = _keyboardMap.GetFirstElementMapWithAction(id);
        if(elementMap != null)
        {
            return _keyboardMap;
        }

        elementMap = _mouseMap.GetFirstElementMapWithAction(id);
        if(elementMap != null)
        {
            return _mouseMap;
        }

        return null;
    }

    public void StartListeningForNewMapping(OptionsControlAssigner optionsControlAssigner)
    {
        ListeningForMapping = true;
        _currentAssigner = optionsControlAssigner;

        // Every new listen gets a fresh 5-second window.
        _promptTime = 5;
    }

    /// <summary>
    /// Only stages the change on the row; the maps are not touched until Apply.
    /// </summary>
    public void StopListeningForNewMapping(ElementAssignment result)
    {
        _currentAssigner.HasUnappliedChange = true;
        _currentAssigner.ReplaceAction = result;

        StopListeningForNewMapping();
    }

    public void StopListeningForNewMapping()
    {
        ListeningForMapping = false;
    }

    public void ResetControls()
    {
        // Removes the saved behavior and maps so the stored XML no longer overrides Rewired's
        // defaults.
        ConfigurationManager.DeleteKey("HWConfig_InputBehaviour");
        ConfigurationManager.DeleteKey("HWConfig_KeyboardMapping");
        ConfigurationManager.DeleteKey("HWConfig_MouseMapping");

        Singleton<GameManager>.Instance.CurrentPlayerInput.controllers.maps.LoadDefaultMaps(ControllerType.Mouse);
        Singleton<GameManager>.Instance.CurrentPlayerInput.controllers.maps.LoadDefaultMaps(ControllerType.Keyboard);
        // Loading defaults can leave maps disabled, so all of the player's maps are enabled again
        // before rows are rebuilt.
        _currentControlPlayer.controllers.maps.SetAllMapsEnabled(true);
        Singleton<OptionsManager>.Instance.ControlMappingQuery.Clear(string.Empty);
        // Load re-reads the player's save data, so the map fields and every row now refer to the
        // default maps.
        Load();
    }

    public void SetDirty()
    {
        _isDirty = true;
    }

    public void Apply()
    {
        // The flag is cleared first, so a second Apply with no new changes writes nothing.
        if (!_isDirty) return;
        _isDirty = false;

        //Assign the new controls
        foreach (var assigner in _assigners)
        {
            if (assigner.HasUnappliedChange)
            {
                assigner.HasUnappliedChange = false;

                // A new binding from rebinding: the old element is removed by ElementMappingID
                // from the row's previous map, then the assignment is written into the map of the
                // device that produced it, which becomes the row's Map.
                if (assigner.ReplaceAction != null && assigner.MapOverride != null)
                {
                    var replaceAction = assigner.ReplaceAction.Value;
                    if (assigner.Map != null)
                    {
                        assigner.Map.DeleteElementMap(assigner.ElementMappingID);
                    }
                    if (assigner.MapOverride != null)
                    {
                        assigner.MapOverride.ReplaceOrCreateElementMap(replaceAction);
                        assigner.Map = assigner.MapOverride;
                    }
                }
                else if (assigner.ElementMappingID >= 0)
                {
                    _keyboardMap.DeleteElementMap(assigner.ElementMappingID);
                    _mouseMap.DeleteElementMap(assigner.ElementMappingID);
                }
            }
           
            // Every row is reset, changed or not, so it re-reads its binding on the next Load.
            assigner.Reset();
        }

        // Inverse of the square root used in Load.
        _currentInputBehavior.mouseXYAxisSensitivity = Mathf.Pow(MouseSensitivitySlider.Value, 2) / 900;
        SetYInversion(InvertYToggle.isOn);
        {
            // Keys written here are the same ones ResetControls deletes.
            var data = _currentInputBehavior.ToXmlString();
            ConfigurationManager.SetString("HWConfig_InputBehaviour", data);
            _currentInputBehavior.ImportXmlString(data);

            data = _keyboardMap.ToXmlString();
            ConfigurationManager.SetString("HWConfig_KeyboardMapping", data);

            data = _mouseMap.ToXmlString();
            ConfigurationManager.SetString("HWConfig_MouseMapping", data);
        }
    }

    /// <summary>
    /// Returns the invert flag of the first mouse element mapped to action id 30, or false if none
    /// exists.
    /// </summary>
    private bool GetYInversion()
    {
        var allMaps = _mouseMap.AllMaps;

        foreach (var map in allMaps)
        {
            if(map.actionId == 30)
            {
                return map.invert;
            }
        }

        return false;
    }

    /// <summary>
    /// Sets the flag on every mouse element mapped to action id 30, not just the first.
    /// </summary>
    private void SetYInversion(bool inverted)
    {
        var allMaps = _mouseMap.AllMaps;

        foreach (var map in allMaps)
        {
            if (map.actionId == 30)
            {
                map.invert = inverted;
            }
        }
    }
}
