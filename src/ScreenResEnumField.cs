/*
 * An EnumField whose names are the available screen resolutions as strings. A negative Value is
 * replaced by the last resolution's index, and any value still outside the names array shows empty
 * text.
 */
using UnityEngine;

public class ScreenResEnumField : EnumField
{
  protected override void Init()
  {
    Resolution[] resolutions = OptionsManager.GetResolutions();

    EnumNames = new string[resolutions.Length];
    for (int i = 0; i < resolutions.Length; i++)
    {
      EnumNames[i] = resolutions[i].ToString();
    }
  }

  protected override void Update()
  {
    if (Value < 0)
    {
      Resolution[] resolutions = OptionsManager.GetResolutions();
      Value = resolutions.Length - 1;
    }

    if (EnumNames.Length == 0 || Value < 0 || Value > EnumNames.Length - 1)
    {
      Output.text = string.Empty;
      return;
    }

    Output.text = EnumNames[Value];
  }
}
