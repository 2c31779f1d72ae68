using ParadoxNotion.Design;
using UnityEngine;

public class ItemMutatorSetMask : ItemMutatorBase
{
  public MeshAttachmentMask Mask;

  public override void ProcessBase(ItemObject item, SpawnEventSourceData sourceData, HurtRandom random)
  {
    // Fast dip out, we might have to calculate the mask to throw out
    if (Mask == null || Mask.TargetType == null)
      return;

    // Can't apply masks if you aren't masked!
    var maskType = item.GetComponent<ItemComponentMaskableType>(false);
    if (maskType == null)
      return;

    // Bail out if the mask is not meant for us
    if (Mask.TargetType != maskType.MaskType)
      return;

    // The storage component is added on clients too, but only the server writes the mask.
    var maskStorage = item.GetOrAddUniqueComponent<ItemComponentMaskStorage>();

    // Only do this on the server, it'll correct the visual on the receiving clients
    if (!uLink.Network.isServer)
      return;

    maskStorage.Mask = Mask;
    maskStorage.Invalidate(item, false);
  }
}
