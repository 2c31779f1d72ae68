/*
 * One row of the rebinding list: it shows an action's translated name and its current key, starts
 * listening through ControlMenuManager on left click and clears the binding on right click.
 * ControlMenuManager.Load fills it through SetData. Update finds the element map from Map when
 * needed and chooses the name to display. ControlMenuManager.Apply reads HasUnappliedChange,
 * ReplaceAction, Map and MapOverride to commit changes, then calls Reset.
 */
using Rewired;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

[SDKScript(Exclude = true)]
public class OptionsControlAssigner : HurtMonoBehavior
{
    public int Action;

    public ActionElementMap ActionElementMap;

    /// <summary>
    /// -1 when SetData found no mapping; Apply uses this id to delete the old element.
    /// </summary>
    public int ElementMappingID;

    public bool HasUnappliedChange;

    public string DescriptiveName;

    public ControlMenuManager Manager;
    public ControllerMap Map;
    /// <summary>
    /// Map of the device that produced the new input, which Apply writes into.
    /// </summary>
    public ControllerMap MapOverride;

    public string Override;

    //If set, will be assigned to controller
    public ElementAssignment? ReplaceAction;

    private OptionsAssignerButton _button;
    private Text _buttonText;
    private Text _text;

    // Use this for initialization
    private void Start()
    {
        _text = GetComponentInChildren<Text>();
        _button = GetComponentInChildren<OptionsAssignerButton>();
        _buttonText = _button.GetComponentInChildren<Text>();

        _button.OnLeftClick.AddListener(ListenForNewMapping);
        _button.OnRightClick.AddListener(ClearMapping);
    }

    //Clear this assignment
    private void ClearMapping()
    {
        // Marks a change without a ReplaceAction, which sends Apply to its delete branch when
        // ElementMappingID is at least 0.
        HasUnappliedChange = true;
        ActionElementMap = null;
        ReplaceAction = null;
        Override = null;
        Map = null;
        MapOverride = null;
        Manager.SetDirty();
    }

    public void SetData(string descriptiveName, InputAction action)
    {
        DescriptiveName = descriptiveName;
        Action = action.id;
        // Looks up the current element by action name through OptionsManager's mapping query.
        ActionElementMap = Singleton<OptionsManager>.Instance.ControlMappingQuery.GetMappingAction(action.name);

        if (ActionElementMap != null)
        {
            ElementMappingID = ActionElementMap.id;
        }
        else
        {
            ElementMappingID = -1;
        }

        HasUnappliedChange = false;
        Override = null;
        name = string.Format("ControlAssigner {0}", action.descriptiveName);
    }

    private void Update()
    {
        _text.text = string.Format("UI/Actions/{0}", DescriptiveName).TryTranslation().ToUpper();

        if (ActionElementMap == null && Map != null)
        {
            // Fills the element map on demand from Map, e.g. when SetData's lookup found nothing.
            ActionElementMap = Map.GetFirstElementMapWithAction(Action);
        }

        // Shows "-" when there is neither a pending name nor a named element, which covers a row
        // cleared by right click.
        if (Override == null && (ActionElementMap == null || string.IsNullOrEmpty(ActionElementMap.elementIdentifierName)))
        {
            _buttonText.text = "-";
            return;
        }

        string toShow;

        // A pending change shows its Override name; otherwise the bound element's name is shown.
        if (!HasUnappliedChange)
        {
            toShow = ActionElementMap.elementIdentifierName;
        }
        else
        {
            toShow = Override;
        }

        var locaterString = string.Format("UI/InputElements/{0}", toShow);
        string output;
        // Falls back to the raw element name when no translation exists.
        if (!locaterString.TryTranslation(out output))
            output = toShow;
        
        _buttonText.text = output;
    }

    public void ListenForNewMapping()
    {
        // Clicks are ignored while any row is listening.
        if (Manager.ListeningForMapping)
            return;

        Manager.StartListeningForNewMapping(this);
    }

    public void Reset()
    {
        // Action -1 marks the row as unset until the next Load calls SetData.
        Action = -1;
        ActionElementMap = null;
        ReplaceAction = null;
    }
}
