/*
 * Lets the player pick a body, hair and beard from the runtime customisation config and renders a
 * rotatable preview. The body dropdown index is used directly, but hair and beard dropdowns
 * reserve entry 0 for "None", so their stored indices are one lower, with -1 meaning none. On
 * enable it loads the setup from player prefs and replays it through the pick handlers. The setup
 * reaches the focused player when that player spawns or through SyncConfiguration. Update renders
 * the preview camera inside a swapped render state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[SDKScriptAttribute(Full=true)]
public class PlayerMeshDefaultsPicker : HurtMonoBehavior, IPlayerSpawnedCallback {
  public float RotationSpeed = 0.7f;

  public Dropdown BodyPicker;

  public Dropdown HairPicker;

  public Dropdown BeardPicker;

  public Button SetCustomisationButton;

  public MeshAttachmentManager MeshManagerPreview;

  public Camera CustomisationPreviewCamera;
  
  public Light CustomisationPreviewLight;

  protected PlayerMeshSetup CurrentConfig = new PlayerMeshSetup();

  /// <summary>
  /// Horizontal drag spins the preview about world up, with the sign inverted. For example, delta.x
  /// of 10 at speed 0.7 turns it by -7 degrees.
  /// </summary>
  public void OnPreviewDrag(BaseEventData data)
  {
    PointerEventData pointerData = data as PointerEventData;
    if (pointerData != null)
    {
      this.MeshManagerPreview.transform.rotation *= Quaternion.AngleAxis(pointerData.delta.x * -RotationSpeed, Vector3.up);
    }
  }

  public void Awake()
  {
    // Registers this picker so OnPlayerSpawned pushes CurrentConfig to the player when one spawns.
    Singleton<GameManager>.Instance.OnPlayerSpawned.Add(this);
    List<string> bodyNameList = new List<string>();
    PlayerCustomisationOptions cusConfig = Singleton<RuntimeAssetManager>.Instance.RefList.PlayerCustomisationConfig;
    for (int i = 0; i < cusConfig.Configs.Length; ++i)
    {
      // Null configs get no entry in the body dropdown.
      if (!(cusConfig.Configs[i] == null))
      {
        bodyNameList.Add(LocalizationUtilities.TryTranslation(cusConfig.Configs[i].DisplayName));
      }
    }

    BodyPicker.ClearOptions();
    BodyPicker.AddOptions(bodyNameList);
    BodyPicker.RefreshShownValue();
    BodyPicker.onValueChanged.AddListener(OnBodyPick);

    HairPicker.onValueChanged.AddListener(OnHairPick);
    BeardPicker.onValueChanged.AddListener(OnBeardPick);

    // Fills the hair and beard lists for the first body so those dropdowns are populated before
    // any body is picked.
    this.BuildHairAndBeardLists(0);
  }

  public void OnPlayerSpawned(PlayerSession session)
  {
    Singleton<GameManager>.Instance.FocusedPlayerReferenceCache.PlayerCustomisationManager.SetConfig(CurrentConfig);
  }

  /// <summary>
  /// Hair and beard indices belong to a particular body, so a body change rebuilds both lists and
  /// resets them to none (-1, dropdown entry 0).
  /// </summary>
  private void OnBodyPick(int index)
  {
    //update hair and beard
    //change preview
    this.CurrentConfig.BaseMeshIndex = index;
    this.BuildHairAndBeardLists(index);

    CurrentConfig.HairIndex = -1;
    CurrentConfig.BeardIndex = -1;

    // Setting value fires onValueChanged when it changes, which calls OnHairPick(0) or
    // OnBeardPick(0) and again stores -1.
    HairPicker.value = 0;
    BeardPicker.value = 0;

    HairPicker.RefreshShownValue();
    BeardPicker.RefreshShownValue();

    this.UpdatePreview();
  }

  private void OnHairPick(int index)
  {
    // Undoes the "None" offset. Dropdown entry 0 becomes -1 (none), and entry 3 becomes
    // HairOptions[2].
    CurrentConfig.HairIndex = index - 1;
    this.UpdatePreview();
  }

  private void OnBeardPick(int index)
  {
    CurrentConfig.BeardIndex = index - 1;
    this.UpdatePreview();
  }

  public void OnEnable()
  {
    CustomisationPreviewLight.enabled = true;

    this.CurrentConfig.ReadFromPlayerPrefs();
    this.SetConfiguration(CurrentConfig);

    this.UpdatePreview();
  }

  private RenderState _renderStateCache = new RenderState();
  
  private RenderState _emptyRenderState = new RenderState();

  /// <summary>
  /// Forces high LOD on the preview, snapshots the scene's render state and applies an empty one.
  /// It then renders the preview camera with its light on, turns the light off and restores the
  /// snapshot, so the light is only on during this render.
  /// </summary>
  public void Update()
  {
    this.MeshManagerPreview.Baker.SetLOD(ELODState.High);

    _renderStateCache.SnapshotScene();
    _emptyRenderState.Apply();
    
    CustomisationPreviewLight.enabled = true;
    
    CustomisationPreviewCamera.Render();
    
    CustomisationPreviewLight.enabled = false;
    
    _renderStateCache.Apply();
  }

  private void UpdatePreview()
  {
    // Indexes Configs directly with BaseMeshIndex; SetConfiguration clamps it into range first.
    PlayerCustomisationConfig config = Singleton<RuntimeAssetManager>.Instance.RefList.PlayerCustomisationConfig.Configs[CurrentConfig.BaseMeshIndex];

    this.MeshManagerPreview.SetDefaults(config.BaseMesh);

    // -1 means none, so only the base mesh is shown.
    if (CurrentConfig.HairIndex != -1)
    {
      this.MeshManagerPreview.AddAsDefault(EDefaultMeshTypes.Hair, config.HairOptions[CurrentConfig.HairIndex]);
    }
    if (CurrentConfig.BeardIndex != -1)
    {
      this.MeshManagerPreview.AddAsDefault(EDefaultMeshTypes.Beard, config.FacialOptions[CurrentConfig.BeardIndex]);
    }
  }

  private void BuildHairAndBeardLists(int baseIndex)
  {
    //has to do new strings when we choose a new base
    List<string> nameList;

    PlayerCustomisationOptions cusConfig = Singleton<RuntimeAssetManager>.Instance.RefList.PlayerCustomisationConfig;

    if (cusConfig == null)
    {
      Debug.LogError("Reflist.PlayerCustomisationConfig was null!");
      return;
    }

    // On a bad index or null config it logs and returns, leaving the previous dropdown lists in
    // place.
    if (baseIndex < 0 || baseIndex >= cusConfig.Configs.Length)
    {
      Debug.LogError("Invalid index: " + baseIndex);
      return;
    }

    PlayerCustomisationConfig config = cusConfig.Configs[baseIndex];

    if (config == null)
    {
      Debug.LogError("PlayerCustomisationConfig was null at " + baseIndex);
      return;
    }

    string noneDisplay = LocalizationUtilities.TryTranslation("Misc/None");
    nameList = new List<string>();
    // "None" sits at entry 0, which matches the -1 offset in OnHairPick and OnBeardPick.
    nameList.Add(noneDisplay);

    for (int i = 0; i < config.HairOptions.Length; ++i)
    {
      if (config.HairOptions[i] != null)
      {
        nameList.Add(LocalizationUtilities.TryTranslation(config.HairOptions[i].GetLocalizationKey()));
      }
    }

    HairPicker.ClearOptions();
    HairPicker.AddOptions(nameList);

    // Dropdown.AddOptions builds its own option entries from the strings, so the list can be
    // cleared and reused for beards.
    nameList.Clear();
    nameList.Add(noneDisplay);

    for (int i = 0; i < config.FacialOptions.Length; ++i)
    {
      if (config.FacialOptions[i] != null)
      {
        nameList.Add(LocalizationUtilities.TryTranslation(config.FacialOptions[i].GetLocalizationKey()));
      }
    }

    BeardPicker.ClearOptions();
    BeardPicker.AddOptions(nameList);
  }

  public void OnDisable()
  {
    CustomisationPreviewLight.enabled = false;
  }

  /// <summary>
  /// Adopts the given setup object and clamps the body index into [0, Configs.Length - 1], or to 0
  /// when Configs is empty. Hair and beard are converted to dropdown indices before OnBodyPick
  /// resets them to -1, then replayed. For example, a stored HairIndex of 2 becomes 3, and
  /// OnHairPick(3) sets it back to 2.
  /// </summary>
  public void SetConfiguration(PlayerMeshSetup customisation)
  {    
    this.CurrentConfig = customisation;

    //ensure that index is within range, 0 incase null
    PlayerCustomisationOptions config = Singleton<RuntimeAssetManager>.Instance.RefList.PlayerCustomisationConfig;
    CurrentConfig.BaseMeshIndex = Mathf.Clamp(CurrentConfig.BaseMeshIndex, 0, Mathf.Max(0, config.Configs.Length - 1));

    //adjust indexes for OnXPick callbacks so picker refreshes when this modifies it
    int HairIndex = CurrentConfig.HairIndex + 1;
    int BeardIndex = CurrentConfig.BeardIndex + 1;

    //it will also call OnXPick which calls the UpdatePreview
    OnBodyPick(CurrentConfig.BaseMeshIndex);
    OnHairPick(HairIndex);
    OnBeardPick(BeardIndex);

    // Sets the dropdowns afterwards so the shown selection matches the replayed setup. Any
    // onValueChanged this fires passes the same values back.
    BodyPicker.value = CurrentConfig.BaseMeshIndex;
    HairPicker.value = HairIndex;
    BeardPicker.value = BeardIndex;

    // Removes every click listener from the customisation button; none is added here.
    this.SetCustomisationButton.onClick.RemoveAllListeners();

    this.UpdatePreview();
  }
  
  /// <summary>
  /// Does nothing without a focused player; otherwise it pushes the setup and forces the
  /// customisation manager to update.
  /// </summary>
  public void SyncConfiguration()
  {
    if (Singleton<GameManager>.Instance.FocusedPlayerReferenceCache == null)
    {
      return;
    }

    Singleton<GameManager>.Instance.FocusedPlayerReferenceCache.PlayerCustomisationManager.SetConfig(CurrentConfig);
    
    Singleton<GameManager>.Instance.FocusedPlayerReferenceCache.PlayerCustomisationManager.ForceConfigUpdate();
  }
}
