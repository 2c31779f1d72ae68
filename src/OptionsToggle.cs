/*
 * Mirrors a bool option onto a child Toggle. Reading the config sets isOn, and each toggle change
 * is written back through SetVar.
 */
using UnityEngine;
using UnityEngine.UI;

public class OptionsToggle : OptionsComponent<bool>
{
  
  private Toggle _toggle;
  
  protected override void Init()
  {
    _toggle = GetComponentInChildren<Toggle>();
    _toggle.onValueChanged.AddListener(UpdateFromToggle);
  }
  
  public override void GetValueFromConfig()
  {
    bool val = GetVar();

    if (_toggle)
    {
      _toggle.isOn = val;
    }
  }
  
  public void UpdateFromToggle(bool b)
  {
    SetVar(b);
  }
}
