/*
 * Builds and runs the options window. On initialisation it reflects over every type implementing
 * IOptionProvider and, for each public field, instantiates a UI component chosen by the field's
 * option attribute or, failing that, by its field type. Edits collect in a temporary
 * configuration. Apply passes it to OptionsManager, applies the control bindings and closes the
 * window. Reset swaps that configuration for the defaults and makes the components reread it.
 * Think reads the tab toggles to decide which single tab container is visible.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using UnityEngine;

[SDKScriptAttribute(Exclude = true)]
public class OptionsMenu : SimpleWindow<OptionsMenu>
{
  [Serializable]
  public class OptionsTab
  {
    public EOptionsMenuTab Value;

    public UnityEngine.UI.Toggle Toggle;

    public RectTransform Container;

    public RectTransform ScrollArea;
  }

  public EOptionsMenuTab CurrentTab;

  public UnityEngine.UI.Button ResetControlsButton;

  public OptionsTab SoundTab;

  public OptionsTab GraphicsTab;

  public OptionsTab ControlsTab;

  private ControlMenuManager _controlManager;

  private OptionsConfiguration _tempConfiguration;

  private MainMenuEvents _events;

  /// <summary>
  /// Fills _tempConfiguration from OptionsManager's current options on first use. OnResetClicked
  /// replaces it with the defaults object, and Apply hands whatever it holds to OptionsManager.
  /// </summary>
  public OptionsConfiguration GetTemporaryConfig()
  {
    if (_tempConfiguration == null)
    {
      _tempConfiguration = OptionsManager.Instance.CurrentOptions;
    }

    return _tempConfiguration;
  }

  #region Components

  public OptionsEnumComponent EnumComponent;

  public OptionsSlider SliderComponent;

  public OptionsToggle ToggleComponent;

  public OptionsLanguagePicker LanguageComponent;

  public OptionsResolutionPicker ResolutionPicker;

  public OptionsIntComponent IntPicker;

  public OptionsDisplayIndexComponent DisplayIndexPicker;

  public OptionsLanguagePicker LanguagePickerInstance;

  #endregion

  protected override void InitialiseInternal()
  {
    List<Type> all = TypeExtensions.GetAllTypesImplementingInterface(typeof(IOptionProvider), null);

    for (int i = 0; i < all.Count; i++)
    {
      Type classType = all[i];

      // GetFields() with no arguments returns public fields only, so non-public fields of a
      // provider never get a component.
      FieldInfo[] fields = classType.GetFields();
      for (int j = 0; j < fields.Length; j++)
      {
        FieldInfo field = fields[j];
        // A null result means the field had no option attribute or matched no rule below. It is
        // logged as a warning, on top of any error already logged inside CreateComponentForField.
        IOptionsComponent component = CreateComponentForField(field);

        if (component == null)
        {
          Debug.LogWarning(string.Format("Failed to find valid options component for {0}.{1}", classType, field));
        }
      }
    }
  }

  /// <summary>
  /// Checks run from the most specific attribute subclass (language, resolution, display index,
  /// range) to plain field type (enum, bool, int), and the first match wins. For example, a float
  /// field with a range attribute gets a slider, while a float field with only the base attribute
  /// returns null.
  /// </summary>
  private IOptionsComponent CreateComponentForField(FieldInfo fieldInfo)
  {
    // Get the attribute
    var attributes = fieldInfo.GetCustomAttributes(typeof(HurtworldOptionAttribute), true);
    if (attributes.Length == 0)
    {
      Debug.LogError(string.Format("Options field {0} has not been set up properly and does not have a HurtworldOptionAttribute", fieldInfo.Name));
      return null;
    }

    // Only the first attribute returned by the inherited lookup is used; any further option
    // attributes on the same field are ignored.
    HurtworldOptionAttribute att = attributes[0] as HurtworldOptionAttribute;

    IOptionsComponent component = null;

    HurtworldOptionLanguageAttribute languageAttribute = att as HurtworldOptionLanguageAttribute;
    if (languageAttribute != null)
    {
      component = Instantiate(LanguageComponent);
      component.SetData(fieldInfo, att);
      // Keeps a reference to the created language picker. If a second language field exists, it
      // overwrites this reference.
      LanguagePickerInstance = (OptionsLanguagePicker)component;
      return component;
    }

    HurtworldOptionResolutionAttribute resolutionAttribute = att as HurtworldOptionResolutionAttribute;
    if (resolutionAttribute != null)
    {
      component = Instantiate(ResolutionPicker);
      component.SetData(fieldInfo, att);
      return component;
    }

    HurtworldOptionDisplayIndexAttribute displayIndexAttribute = att as HurtworldOptionDisplayIndexAttribute;
    if (displayIndexAttribute != null)
    {
      component = Instantiate(DisplayIndexPicker);
      component.SetData(fieldInfo, att);
      return component;
    }

    HurtworldOptionRangeAttribute rangeAtt = att as HurtworldOptionRangeAttribute;
    if (rangeAtt != null)
    {
      component = Instantiate(SliderComponent);
      component.SetData(fieldInfo, att);
      return component;
    }

    // Because this is checked after the attribute subclasses, an enum field carrying a range
    // attribute still gets a slider.
    if (fieldInfo.FieldType.IsEnum)
    {
      component = Instantiate(EnumComponent);
      component.SetData(fieldInfo, att);
      return component;
    }

    if (fieldInfo.FieldType == typeof(bool))
    {
      component = Instantiate(ToggleComponent);
      component.SetData(fieldInfo, att);
      return component;
    }

    if (fieldInfo.FieldType == typeof(int))
    {
      component = Instantiate(IntPicker);
      component.SetData(fieldInfo, att);
      return component;
    }

    return null;
  }

  protected override void OnOpen()
  {
    // Listeners are cleared before adding so that reopening the window does not register
    // OnResetClicked more than once.
    ResetControlsButton.onClick.RemoveAllListeners();
    ResetControlsButton.onClick.AddListener(OnResetClicked);

    // Cached for OnClose. If no ancestor has MainMenuEvents, OnClose falls back to the singleton.
    _events = transform.GetComponentInAncestors<MainMenuEvents>();

    // Passing true also finds the control manager while it sits on an inactive object, such as the
    // hidden Controls container. Init runs on every open.
    _controlManager = GetComponentInChildren<ControlMenuManager>(true);
    _controlManager.Init();

    gameObject.SetActive(true);
  }

  /// <summary>
  /// Replaces the working configuration with defaults, resets the control bindings, then makes the
  /// components show the new values. Nothing reaches OptionsManager until Apply.
  /// </summary>
  private void OnResetClicked()
  {
    _tempConfiguration = OptionsManager.Instance.GetDefaultOptionsConfiguration();
    _controlManager.ResetControls();
    Refresh();
  }

  private void Refresh()
  {
    var components = gameObject.GetComponentsByInterfaceInChildren<IOptionsComponent>(false);
    foreach (IOptionsComponent component in components)
    {
      component.GetValueFromConfig();
    }
  }

  /// <summary>
  /// Toggles are tested in the order Graphics, Sound, Controls, so the first one that is on wins.
  /// If none is on, CurrentTab keeps its previous value and that tab's container stays visible.
  /// </summary>
  public override void Think()
  {
    //dynamic tab changing
    if (GraphicsTab.Toggle.isOn)
    {
      CurrentTab = EOptionsMenuTab.Graphics;
    }
    else if (SoundTab.Toggle.isOn)
    {
      CurrentTab = EOptionsMenuTab.Sound;
    }
    else if (ControlsTab.Toggle.isOn)
    {
      CurrentTab = EOptionsMenuTab.Controls;
    }

    GraphicsTab.Container.gameObject.SetActive(CurrentTab == EOptionsMenuTab.Graphics);
    SoundTab.Container.gameObject.SetActive(CurrentTab == EOptionsMenuTab.Sound);
    ControlsTab.Container.gameObject.SetActive(CurrentTab == EOptionsMenuTab.Controls);
  }

  /// <summary>
  /// Order matters: the option configuration is handed over first, then the control bindings are
  /// applied, and only then is the window closed.
  /// </summary>
  public void Apply()
  {
    // Apply options
    OptionsManager.Instance.SetNewConfiguration(_tempConfiguration);

    _controlManager.Apply();

    Close();
  }

  /// <summary>
  /// Makes the main menu update itself from the current game state, using the events object found
  /// on open or the MainMenuEvents singleton.
  /// </summary>
  protected override void OnClose()
  {
    if (_events == null)
    {
      _events = MainMenuEvents.Instance;
    }

    _events.UpdateFromState(GameManager.Instance.GameState);
  }
}
