/*
 * Base for effects fired at a position and rotation; Trigger does nothing here.
 */
using UnityEngine;

public class OneShotParticleEffect : HurtMonoBehavior
{
  public virtual void Trigger(Vector3 Position, Quaternion rotation)
  {
  }
}
