/*
 * A clan window made of panels in a horizontally scrolling strip, with one panel visible per
 * window width. A navigation stack records the visited panels. Scrolling moves the target panel
 * next to the top one, animates one width left and pushes it. Back pops a panel and animates to
 * the slot of the new top. The top entry decides the window's context, which controls input
 * locking and what gets refreshed. OnOpen resets the strip to a roster or clanless start panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using uLink;

[SDKScript(NoMethods = false, InheritOveride = "InteractionWindowBase<SuperClanWindow>")]
public class SuperClanWindow : InteractionWindowBase<SuperClanWindow>
{
    public ItemGeneratorAsset ClanCreatorGenerator;

    public AnimationCurve TransitionCurve;
    public float TransitionTime = 0.25f;
    public RectTransform HorizontalScroller;
    public RectTransform BackButton;

    /// <summary>
    /// Panel roots cached in Awake. GetCurrentContext compares stack entries against these
    /// references.
    /// </summary>
    private RectTransform _clanRosterWindow;
    private RectTransform _clansListWindow;
    private RectTransform _clanApplicationsWindow;
    private RectTransform _clanAdministrationWindow;
    private RectTransform _focusedClanWindow;
    private RectTransform _focusedMemberWindow;
    public RectTransform ConfirmationWindow;

    public RectTransform ClanlessWindow;

    public FocusedClanPanel FocusedClanPanel;
    public ClansListPanel ClansListPanel;
    public ClanAdminPanel ClanAdminPanel;
    public ClanRosterPanel ClanRosterPanel;
    public ClanApplicationsPanel ClanApplicationsPanel;
    public FocusedMemberPanel FocusedMemberPanel;

    /// <summary>
    /// The first entry is the start panel and the last is the visible one. The entry at stack index
    /// k sits at scroller x = -k * width.
    /// </summary>
    [SerializeField]
    private List<RectTransform> _navigationStack = new List<RectTransform>();

    /// <summary>
    /// State of the running transition coroutine.
    /// </summary>
    private float _transitionStartTime;
    private float _transitionEndTime;
    private float _transitionStartPos;

    protected override void Awake()
    {
        base.Awake();
        _clanRosterWindow = this.ClanRosterPanel.transform as RectTransform;
        _clansListWindow = this.ClansListPanel.transform as RectTransform;
        _clanApplicationsWindow = this.ClanApplicationsPanel.transform as RectTransform;
        _clanAdministrationWindow = this.ClanAdminPanel.transform as RectTransform;
        _focusedClanWindow = this.FocusedClanPanel.transform as RectTransform;
        _focusedMemberWindow = this.FocusedMemberPanel.transform as RectTransform;
    }

    public override bool ShouldLockInput()
    {
        return ShouldLockInput4RealThisTime();
    }

    /// <summary>
    /// Input is locked only while the clan description is being edited on the administration panel.
    /// </summary>
    public override bool ShouldLockInput4RealThisTime()
    {
        EClanWindowContext context = this.GetCurrentContext();
        if (context == EClanWindowContext.Administration && ClanAdminPanel.DescriptionInput.IsEditing())
        {
            return true;
        }

        return false;
    }

    private void InvalidateBreadcrumbs()
    {
        BackButton.gameObject.SetActive(_navigationStack.Count > 1);
    }

    private void SetupScrollNext(RectTransform target)
    {
        // The target is moved to the sibling slot after the current top panel, so it sits one
        // width to the right wherever it was before. This must run before the push in ScrollTo.
        int assignedIndex = _navigationStack.Count - 1;
        int siblingIndex = _navigationStack[assignedIndex].GetSiblingIndex();
        target.SetSiblingIndex(siblingIndex + 1);
    }

    private void ScrollTo(RectTransform target)
    {
        this.SetupScrollNext(target);
        // The visible slot comes from the scroller's x, even during a transition. With width 800
        // and x = -1000, FloorToInt(-1.25) = -2 gives slot 2, so the target x is -2400.
        int currentVisibleChildIndex = -Mathf.FloorToInt(HorizontalScroller.anchoredPosition.x / GetWidth());

        float newPosX = (currentVisibleChildIndex + 1) * GetWidth();

        TransitionTo(-newPosX, TransitionTime);
        _navigationStack.Add(target);
        InvalidateBreadcrumbs();
    }

    public void OnBackButton()
    {
        if (_navigationStack.Count <= 1)
        {
            return;
        }

        _navigationStack.RemoveAt(_navigationStack.Count - 1);
        // After the pop the new top sits at index Count-1. For example, going from three entries
        // to two moves the scroller to x = -width.
        float newPos = -(_navigationStack.Count - 1) * GetWidth();
        TransitionTo(newPos, TransitionTime);
        this.InvalidateBreadcrumbs();
        EClanWindowContext context = this.GetCurrentContext();
        // Only the roster and the clans list are refreshed on return. Other panels keep their
        // content.
        if (context == EClanWindowContext.Roster)
        {
            this.ClanRosterPanel.OnOpen();
            ClanManager.Instance.RequestRosterUpdate();
        }
        else if (context == EClanWindowContext.ClansList)
        {
            this.ClansListPanel.Invalidate();
        }
    }

    public void ScrollToClansList()
    {
        ScrollTo(_clansListWindow);
        // Each scroll variant pushes its panel. Clans list, applications and administration also
        // trigger a refresh, while the other panels get their data from their callers.
        this.ClansListPanel.Invalidate();
    }

    public void ScrollToClanApplications()
    {
        ScrollTo(_clanApplicationsWindow);
        ClanManager.Instance.RequestApplicationsUpdate();
    }

    public void ScrollToClanAdministration()
    {
        ScrollTo(_clanAdministrationWindow);
        ClanAdminPanel.Invalidate();
    }

    public void ScrollToFocusClan()
    {
        ScrollTo(_focusedClanWindow);
    }

    public void ScrollToConfirmation()
    {
        ScrollTo(ConfirmationWindow);
    }

    public void ScrollToFocusMember()
    {
        ScrollTo(_focusedMemberWindow);
    }

    protected override void OnOpen()
    {
        base.OnOpen();
        // Snaps the scroller to x 0 and stops any transition before the stack is rebuilt.
        ResetScroll();
        
        _navigationStack.Clear();

        bool isClanless = (ClanManager.Instance.LocalClan == null);
        this.ClanlessWindow.gameObject.SetActive(isClanless);
        this._clanRosterWindow.gameObject.SetActive(!isClanless);

        RectTransform initial = isClanless ? this.ClanlessWindow : this._clanRosterWindow;
        // As the first child, the start panel sits at scroll position 0, which matches its place
        // at stack index 0.
        initial.SetAsFirstSibling();
        _navigationStack.Add(initial);
        InvalidateBreadcrumbs();
        if (!isClanless)
        {
            ClanRosterPanel.OnOpen();
        }
    }

    [ContextMenu("Reset scroll")]
    private void ResetScroll()
    {
        Vector2 ap = HorizontalScroller.anchoredPosition;
        ap.x = 0;
        HorizontalScroller.anchoredPosition = ap;
        // cancel running coroutines.
        StopAllCoroutines();
    }

    private void TransitionTo(float newPosX, float transitionTime)
    {
        // Stopping all coroutines on this component means a new transition starts from wherever
        // the last one left the scroller.
        StopAllCoroutines();
        StartCoroutine(TransitionToCR(newPosX, transitionTime));
    }

    /// <summary>
    /// Eases x from its current value to newPosX over transitionTime seconds along TransitionCurve.
    /// LerpUnclamped lets curve values outside 0 to 1 overshoot. With a zero time the loop is
    /// skipped and x jumps.
    /// </summary>
    private IEnumerator TransitionToCR(float newPosX, float transitionTime)
    {
        _transitionStartTime = Time.time;
        _transitionEndTime = _transitionStartTime + transitionTime;
        _transitionStartPos = HorizontalScroller.anchoredPosition.x;
        while (Time.time < _transitionEndTime)
        {
            float normalizedTime = Mathf.InverseLerp(_transitionStartTime, _transitionEndTime, Time.time);
            float normalizedPosition = TransitionCurve.Evaluate(normalizedTime);
            float newPositionX = Mathf.LerpUnclamped(_transitionStartPos, newPosX, normalizedPosition);
            Vector2 newPosition = HorizontalScroller.anchoredPosition;
            newPosition.x = newPositionX;
            HorizontalScroller.anchoredPosition = newPosition;
            yield return null;
        }
        // Setting x to the target after the loop keeps the last frame's curve value from leaving
        // it short.
        Vector2 finalPosition = HorizontalScroller.anchoredPosition;
        finalPosition.x = newPosX;
        HorizontalScroller.anchoredPosition = finalPosition;
    }

    /// <summary>
    /// One scroll step, which is this window's own rect width. It is 0 when the transform is not a
    /// RectTransform.
    /// </summary>
    private float GetWidth()
    {
        RectTransform root = transform as RectTransform;
        if (root == null)
        {
            return 0.0f;
        }
        return root.rect.size.x;
    }

    [ContextMenu("Dump width")]
    private void DumpWidth()
    {
        Debug.Log(GetWidth());
    }

    [ContextMenu("TestScrollNext")]
    private void TestScrollNext()
    {
        // Uses the same slot arithmetic as ScrollTo over one second, but leaves the stack and
        // sibling order untouched.
        int currentVisibleChildIndex = -Mathf.FloorToInt(HorizontalScroller.anchoredPosition.x / GetWidth());

        float newPosX = (currentVisibleChildIndex + 1) * GetWidth();

        TransitionTo(-newPosX, 1.0f);

    }

    public EClanWindowContext GetCurrentContext()
    {
        // Maps the top of the stack to a context. The clanless and confirmation panels match no
        // branch and give None.
        if (_navigationStack.Count == 0)
        {
            return EClanWindowContext.None;
        }

        RectTransform rt = _navigationStack[_navigationStack.Count - 1];

        if (rt == _clanRosterWindow)
        {
            return EClanWindowContext.Roster;
        }
        else if (rt == _clansListWindow)
        {
            return EClanWindowContext.ClansList;
        }
        else if (rt == _focusedClanWindow)
        {
            return EClanWindowContext.FocusedClan;
        }
        else if (rt == _clanApplicationsWindow)
        {
            return EClanWindowContext.Applications;
        }
        else if (rt == _clanAdministrationWindow)
        {
            return EClanWindowContext.Administration;
        }
        else if (rt == _focusedMemberWindow)
        {
            return EClanWindowContext.FocusedMember;
        }

        return EClanWindowContext.None;
    }

    public void SetFocusedClan(Clan clan)
    {
        if(clan == null)
        {
            Debug.LogError("Don't try and focus a null clan!");
            return;
        }
        // Scrolls first, then stores the clan, requests fresh data and refreshes right away with
        // what the clan object currently holds.
        this.ScrollToFocusClan();
        this.FocusedClanPanel.SetFocusedClan(clan);
        
        ClanManager.Instance.RequestFocusedClanUpdate(clan);
        this.FocusedClanPanel.Invalidate();
    }

    public void TryStartClanCreator()
    {
        // Each lookup below must succeed in turn: the item in storage, its slot and its
        // clan-creator component. Any failure shows an alert and stops.
        Inventory i = GameManager.Instance.FocusedPlayerReferenceCache.Storage;
        bool hasCreator = i.HasItem(this.ClanCreatorGenerator, 1);
        if (!hasCreator)
        {
            AlertManager.Instance.GenericTextClient("No clan creator found");
            return;
        }
        int slotIndex = i.GetSlotIndex(this.ClanCreatorGenerator);

        ItemObject clanCreatorItem = i.GetSlot(slotIndex);
        if (clanCreatorItem == null)
        {
            AlertManager.Instance.GenericTextClient("No clan creator found");
            Debug.LogError("HasItem was true but couldn't resolve into clan item");
            return;
        }

        ItemComponentClanCreator creatorComponent = clanCreatorItem.GetComponent<ItemComponentClanCreator>(false);
        if (creatorComponent == null)
        {
            AlertManager.Instance.GenericTextClient("Clan creator item was a forgery");
            return;
        }

        creatorComponent.StartRegistration(clanCreatorItem);
    }

    /// <summary>
    /// WARNING: this will destroy any pre-existing instances in the clan windows.
    /// </summary>
    [ContextMenu("ForceReopen")]
    public void ForceReopen()
    {
        if (!IsOpen)
        {
            return;
        }
        // Rerunning OnOpen also resets the scroll and the navigation stack to the start panel.
        this.OnOpen();
    }

    protected override void OnInteractionEnded()
    {
        // Ending an interaction leaves the window and its state unchanged.
        return;
    }

    public override void OnTargetSet(GameObject target)
    {
        return;
    }
}

/// <summary>
/// Which panel is on top of the navigation stack. It is used for input locking and for choosing
/// what to refresh on back.
/// </summary>
public enum EClanWindowContext
{
    None,
    Roster,
    ClansList,
    Applications,
    Administration,
    FocusedClan,
    FocusedMember,
    Confirmation
}
