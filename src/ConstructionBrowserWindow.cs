/*
 * A full-screen construction browser that sorts every browser attachment identifier into a nested
 * prefab, placement mode, size and material lookup and feeds it to a chain of sort rows.
 * InitialiseInternal builds the lookup once, selects the first identifier and rebuilds the root
 * row. GainFocus and LoseFocus slide the rows in and out. Rows report choices through
 * ResolveIdentifier, which asks the row chain for the combined identifier. If that identifier is a
 * known browser identifier, the method makes it current on the focused player's construction
 * manager and refreshes the material cost display. Each Increment method steps one level of the
 * chain.
 */
using System;
using System.Linq;
using Rewired;
using uLink;
using UnityEngine;
using UnityEngine.UI;

public class ConstructionBrowserWindow : SimpleWindow<ConstructionBrowserWindow>
{
    public GameObject SelectorRowPrefab;
    public ConstructionAttachmentIdentifier CurrentIdentifier;

    public GameObject SortRowGameObject;

    private ConstructionIdentifierMapping _mapper;
    private IConstructionSortRow _prefabKeySortRow;

    public bool IsShowing;

    private ConstructionBrowserMaterialDisplay _browserMaterialDisplay;
    private Player _playerInput;
    private bool _init;

    protected override void Awake()
    {
        base.Awake();
        // Initialises in Awake; the _init guard turns later InitialiseInternal calls into no-ops.
        InitialiseInternal();
        // Makes sure the parent canvas has a GraphicRaycaster so the selector buttons receive
        // pointer events.
        transform.parent.gameObject.GetOrAddComponent<GraphicRaycaster>();
    }

    public override bool HasFocus()
    {
        return IsShowing;
    }

    protected override void InitialiseInternal()
    {
        if (_init) return;

        var rectTransform = transform as RectTransform;
        // Stretches the window to fill its parent exactly.
        rectTransform.anchorMin = Vector2.zero;
        rectTransform.anchorMax = Vector2.one;
        rectTransform.sizeDelta = Vector2.zero;

        _prefabKeySortRow = SortRowGameObject.GetComponentByInterface<IConstructionSortRow>();
        _browserMaterialDisplay = GetComponentInChildren<ConstructionBrowserMaterialDisplay>();

        _mapper = new ConstructionIdentifierMapping();

        _init = true;

        var identifiers = Singleton<ConstructionAttachmentManager>.Instance.BrowserAttachmentIdentifiers;

        // Assumes at least one browser identifier exists.
        CurrentIdentifier = identifiers[0];

        _mapper.Clear();

        for (var i = 0; i < identifiers.Count; i++)
        {
            var identifier = identifiers[i];
            // Each identifier is filed under its four keys, so the rows can narrow the choice one
            // key per level.
            _mapper.AddMapping(identifier.PrefabKey, identifier.PlacementMode, identifier.SizeKey, identifier.MaterialKey, identifier);
        }

        CurrentIdentifier = Singleton<ConstructionAttachmentManager>.Instance.BrowserAttachmentIdentifiers[0];

        _prefabKeySortRow.SetIdentifier(CurrentIdentifier);
        // The root row gets a null parent key and the whole lookup.
        _prefabKeySortRow.Rebuild(null, _mapper.Mapping);
    }

    private void OnGameStateChange(EGameState oldState, EGameState newState)
    {
        Close();
    }

    public override void Think()
    {
        var identifier = _prefabKeySortRow.ResolveIdentifier();
        // Tells the row chain whether the combined current choice is a complete known identifier,
        // which drives the cursor's valid or invalid tint.
        _prefabKeySortRow.SetSelectionFinished(Singleton<ConstructionAttachmentManager>.Instance.BrowserAttachmentIdentifiers.Contains(identifier));

        if (_playerInput == null)
        {
            // Retries every frame until the player input is available, then keeps it.
            _playerInput = GameManager.Instance.CurrentPlayerInput;
        }

        if (!IsShowing)
            return;
    }

    protected override void OnOpen()
    {
        // Opening starts unfocused with all rows hidden; GainFocus must be called to slide them
        // in.
        LoseFocus();
    }

    public void GainFocus()
    {
        IsShowing = true;
        // Rebuilds before showing so the buttons and selection match the current lookup.
        _prefabKeySortRow.Rebuild(null, _mapper.Mapping);
        _prefabKeySortRow.Show();
    }

    public void LoseFocus()
    {
        HideAllRows();
        IsShowing = false;
    }

    public void SetConstructionItemIdentifier(ConstructionAttachmentIdentifier identifier)
    {
        // The material display refreshes even when the identifier is unchanged, because this runs
        // before the equality early return.
        InvalidateMaterialDisplay(identifier);

        if (CurrentIdentifier.Equals(identifier))
            return;


        // Unknown identifiers are logged and ignored, leaving the player's target as it was.
        if (!Singleton<ConstructionAttachmentManager>.Instance.BrowserAttachmentIdentifiers.Contains(identifier))
        {
            Debug.LogError(
                $"Attempted to set identifier to {identifier} but it wasn't recognised!");
            return;
        }

        CurrentIdentifier = identifier;

        var playerReference = RefTrackedBehavior<EntityReferenceCache>.GetByTransform(GameManager.Instance.FocusedPlayer.transform);
        var playerConstructionManager = playerReference.PlayerConstructionManager;
        playerConstructionManager.TargetIdentifier = identifier;
        // Each new identifier restarts the player's selection at index 0.
        playerConstructionManager.TargetIndex = 0;
    }

    private void InvalidateMaterialDisplay(ConstructionAttachmentIdentifier identifier)
    {
        var attachmentPrefabs = Singleton<ConstructionAttachmentManager>.Instance.GetAttachmentPrefabsFromIdentifier(identifier);

        if (attachmentPrefabs.Count == 0)
        {
            _browserMaterialDisplay.Hide();
            return;
        }

        // Only the first prefab found for the identifier decides the displayed cost.
        var first = attachmentPrefabs.First();
        var attachment = first.Value;

        var placementProperties = attachment.GetConstructionAttachmentProperties().PlacementProperties;

        if (placementProperties.UseResourceCost)
        {
            _browserMaterialDisplay.SetData(placementProperties.ResourceCostItem, placementProperties.ResourceCostCount);
        }
        else
        {
            _browserMaterialDisplay.Hide();
        }
    }

    public void ResolveIdentifier()
    {
        // MaterialKeySortRow calls this after each value change; identifiers that don't fully
        // match a browser identifier are ignored.
        var identifier = _prefabKeySortRow.ResolveIdentifier();

        if (Singleton<ConstructionAttachmentManager>.Instance.BrowserAttachmentIdentifiers.Contains(identifier))
        {
            SetConstructionItemIdentifier(identifier);
        }
    }

    public void HideAllRows()
    {
        _prefabKeySortRow.Hide(true);
    }

    [ContextMenu("Dump mapping")]
    public void DumpMapping()
    {
        // Writes one line per leaf of the four-level lookup, joining the keys along the path with
        // the stored identifier.
        var toShow = "_mapper.Mapping:";
        foreach (var v in _mapper.Mapping)
        {
            foreach (var varKey in v.Value)
            {
                foreach (var variable in varKey.Value)
                {
                    foreach (var keyValuePair in variable.Value)
                    {
                        var key = keyValuePair.Key;
                        var value = keyValuePair.Value;
                        toShow += $"\n{v.Key}|{varKey.Key}|{variable.Key}|{keyValuePair.Key}|{key}|{value}";
                    }
                }
            }
        }

        Debug.Log(toShow);
    }

    public void IncrementPrefabKey()
    {
        _prefabKeySortRow.Increment();
    }

    public void IncrementPlacementMode()
    {
        // Each deeper Increment walks one more child row, so each level needs a child row to
        // exist.
        _prefabKeySortRow.GetChildRow().Increment();
    }

    public void IncrementSize()
    {
        _prefabKeySortRow.GetChildRow().GetChildRow().Increment();
    }

    public void IncrementMaterial()
    {
        _prefabKeySortRow.GetChildRow().GetChildRow().GetChildRow().Increment();
    }
}
