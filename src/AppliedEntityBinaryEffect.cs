
/*
 * Binary effect asset with a DefaultDuration that always reports itself as removable.
 */
using UnityEngine;

[SDKScript(Full = false)]
[CreateAssetMenu(menuName = "Assets/EntityStats/Applied Binary Effect")]
public class AppliedEntityBinaryEffect : EntityBinaryEffect
{
  public float DefaultDuration = 5f;

  public override bool IsRemovable()
  {
    return true;
  }
}
