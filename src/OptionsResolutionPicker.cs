/*
 * Binds an integer option to a child EnumField. Reading the config sets the field's selected
 * index, and the field's change event writes the chosen index back through SetVar.
 */
using System.Collections.Generic;

using UnityEngine;

public class OptionsResolutionPicker : OptionsComponent<int>
{
  private EnumField _enumField;
  
  private List<string> _resolutions;
  
  protected override void Init()
  {
    _enumField = GetComponentInChildren<EnumField>();
    _enumField.OnValueChanged.AddListener(UpdateFromEnumField);
  }
  
  public override void GetValueFromConfig()
  {
    _enumField.Value = GetVar();
  }
  
  public void UpdateFromEnumField(int f)
  {
    SetVar(f);
  }
}
