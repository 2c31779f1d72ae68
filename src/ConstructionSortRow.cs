/*
 * The base for one level of the construction browser: a sliding grid of selector buttons for the
 * keys of one lookup level, a ConstructionSelectedDisplay for the chosen key, and a cursor. Rows
 * form a chain through ChildGameObject. SetValue asks the subclass for the child's lookup and
 * rebuilds, snaps and shows the child, so a choice cascades downward. Show and Hide only set a
 * target anchor that Update slides toward. Hidden rows sit one screen width left and keep the
 * cursor on the selected display. Buttons are pooled: GetButtonInstance reuses or creates one, and
 * ReleaseButtons deactivates the surplus.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

[SDKScriptAttribute(Flatten = true, InheritDepth = 1)]
public abstract class ConstructionSortRow<T> : HurtMonoBehavior, IConstructionSortRow
{
    protected const float RightMargin = 0;
    /// <summary>
    /// Units per second; a 1920-pixel slide takes about 0.26 s.
    /// </summary>
    protected const float MoveSpeed = 7500;
    public GameObject SelectorButtonPrefab;
    protected ConstructionSelectedDisplay CurrentlySelectedSprite;
    protected ConstructionBrowserCursor ConstructionBrowserCursor;
    public RectTransform SelectionGrid;
    public GameObject ChildGameObject;

    protected List<ConstructionSelectorButton> Buttons;
    protected object CurrentValue;
    /// <summary>
    /// Set by subclasses in Rebuild to the value the parent row chose.
    /// </summary>
    protected object ParentKey;
    protected IConstructionSortRow ChildRow;
    private Vector2 _targetAnchorPosition;
    public bool IsShowing;
    private bool _isInitialised;

    public abstract void Increment();

    protected abstract IDictionary GetChildMapping();
    public abstract void SetIdentifier(ConstructionAttachmentIdentifier identifier);
    public abstract bool Rebuild(object parentKey, IDictionary dictionary);
    public abstract ConstructionAttachmentIdentifier ResolveIdentifier();

    protected abstract int GetCurrentCount();

    public void Awake()
    {
        Initialize();
    }

    public void Initialize()
    {
        // The parent row calls Initialize before this row's own Awake may have run, so the guard
        // keeps setup to one pass.
        if (_isInitialised) return;
        _isInitialised = true;

        CurrentlySelectedSprite = GetComponentInChildren<ConstructionSelectedDisplay>();
        ChildRow = ChildGameObject.GetComponentByInterface<IConstructionSortRow>();
        Buttons = new List<ConstructionSelectorButton>();
        ConstructionBrowserCursor = GetComponentInChildren<ConstructionBrowserCursor>();
        // The cursor starts on the selected display until a button is highlighted.
        ConstructionBrowserCursor.SetTargetTransform(CurrentlySelectedSprite.transform);

        if (ChildRow != null)
        {
            // Initialises the child now so its lists exist before this row's SetValue rebuilds it.
            ChildRow.Initialize();
        }
    }

    public void Show()
    {
        IsShowing = true;
        _targetAnchorPosition = new Vector2(0, 0);
        gameObject.SetActive(true);
        // While the row is open the selected display fades out; Hide fades it back in.
        CurrentlySelectedSprite.Hide();
        var buttonCount = Buttons.Count;
        for (var index = 0; index < buttonCount; index++)
        {
            var button = Buttons[index];
            // Marks the button whose Value equals the current value; each pooled button's Value
            // must be non-null here.
            button.SetSelected(button.Value.Equals(CurrentValue));
        }
    }

    public void Hide(bool hideChildren)
    {
        IsShowing = false;
        CurrentlySelectedSprite.Show();
        // Parks the grid a full screen width to the left.
        _targetAnchorPosition = new Vector2(-Screen.width, 0);

        if (ChildRow != null)
        {
            // With hideChildren false, the child rows stay where they are.
            if (hideChildren) ChildRow.Hide(true);
        }
    }

    public void PopInstant()
    {
        // Snaps the grid left by its own width so a following Show slides it in from just off its
        // edge.
        _targetAnchorPosition = new Vector2(-SelectionGrid.rect.width, 0);
        SelectionGrid.anchoredPosition = _targetAnchorPosition;
    }

    public IConstructionSortRow GetChildRow()
    {
        return ChildRow;
    }

    private void Update()
    {
        SelectionGrid.anchoredPosition = Vector2.MoveTowards(SelectionGrid.anchoredPosition, _targetAnchorPosition, MoveSpeed * Time.deltaTime);

        if (!IsShowing)
        {
            // A hidden row keeps its cursor on the selected display.
            ConstructionBrowserCursor.SetTargetTransform(CurrentlySelectedSprite.transform);
        }
    }

    protected ConstructionSelectorButton GetButtonInstance(int index)
    {
        ConstructionSelectorButton button;
        GameObject buttonGameObject;
        // Callers request indices in order 0, 1, 2 and so on, so creating one button when index
        // equals Count keeps the list dense; e.g. with 3 pooled, index 3 creates the fourth.
        if (index >= Buttons.Count)
        {
            buttonGameObject = Instantiate(SelectorButtonPrefab);
            buttonGameObject.transform.SetParent(SelectionGrid);
            button = buttonGameObject.GetComponent<ConstructionSelectorButton>();
            Buttons.Add(button);
        }

        var retVal = Buttons[index];
        retVal.gameObject.SetActive(true);

        return retVal;
    }

    protected void ReleaseButtons(int count)
    {
        // E.g. count 2 with 5 pooled deactivates buttons 3 to 5 but keeps them for reuse.
        for (var index = count; index < Buttons.Count; index++)
        {
            var button = Buttons[index];
            button.gameObject.SetActive(false);
        }
    }

    protected virtual Sprite GetSprite(string value)
    {
        return SpriteResourceLoader.GetSprite(value);
    }

    protected virtual void SetValue(object value)
    {
        CurrentValue = value;

        // A sprite is set only when there is a value and the current level has at least one entry.
        if (value != null && CurrentlySelectedSprite != null && CurrentValue != null && GetCurrentCount() > 0)
        {
            CurrentlySelectedSprite.SetSprite(GetSprite(GetCurrentValue().ToString()));
        }

        if (ChildRow != null)
        {
            var childMapping = GetChildMapping();

            if (childMapping != null)
            {
                // The child is snapped and shown only when Rebuild reports a real choice; for
                // MaterialKeySortRow that means more than one entry.
                if (ChildRow.Rebuild(CurrentValue, childMapping))
                {
                    ChildRow.PopInstant();
                    ChildRow.Show();
                }
            }
        }
    }

    public void SetHighlightPosition(Transform target)
    {
        ConstructionBrowserCursor.SetTargetTransform(target.transform);
    }

    public virtual void SetSelectionFinished(bool isFinished)
    {
        // Called down the chain from the window's Think each frame. A finished selection makes the
        // cursor valid and marks every child finished.
        if (isFinished)
        {
            ConstructionBrowserCursor.SetValid(true);
            ChildRow.SetSelectionFinished(true);
        }
        else
        {
            var childMapping = GetChildMapping();

            if (childMapping != null)
            {
                // A child level with at most one option has nothing left to choose, so the
                // incomplete choice is this row's and its cursor turns invalid.
                if (childMapping.Count <= 1)
                {
                    ChildRow.SetSelectionFinished(true);
                    ConstructionBrowserCursor.SetValid(false);
                }
                else
                {
                    ChildRow.SetSelectionFinished(false);
                }
            }
            else
            {
                // With no child lookup, the incomplete choice also belongs to this row.
                ChildRow.SetSelectionFinished(true);
                ConstructionBrowserCursor.SetValid(false);
            }

        }
    }

    protected virtual T GetCurrentValue()
    {
        // The cast throws if CurrentValue is not a T; a null only logs and is returned.
        var value = (T)CurrentValue;
        if (value == null)
        {
            Debug.LogError("CurrentValue was null!");
        }
        return value;
    }
}
