/*
 * Appends the selected mesh attachment group to the item's gear mesh attachments component,
 * creating that component if it is absent. ToString names the group or says "Nothing selected".
 */
using UnityEngine;

public class ItemMutatorAddGearMesh : ItemMutatorBase
{
  public MeshAttachmentConfigGroup MeshGroup;

  public override void ProcessBase(ItemObject item, SpawnEventSourceData sourceData, HurtRandom random)
  {
    item.GetOrAddUniqueComponent<ItemComponentGearMeshAttachments>().MeshAttachmentGroups.Add(MeshGroup);
  }

  public override string ToString()
  {
    return string.Format("AddGearMesh " + (MeshGroup != null ? MeshGroup.name : "Nothing selected"));
  }
}
