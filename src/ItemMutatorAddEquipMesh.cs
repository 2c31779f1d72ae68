/*
 * Appends the selected mesh attachment group to the item's equip mesh attachments component,
 * creating that component if it is absent. ToString names the group or says "Nothing selected".
 */
using UnityEngine;

public class ItemMutatorAddEquipMesh : ItemMutatorBase
{
  public MeshAttachmentConfigGroup MeshGroup;

  public override void ProcessBase(ItemObject item, SpawnEventSourceData sourceData, HurtRandom random)
  {
    item.GetOrAddUniqueComponent<ItemComponentEquipMeshAttachments>().MeshAttachmentGroups.Add(MeshGroup);
  }

  public override string ToString()
  {
    return string.Format("AddEquipMesh " + (MeshGroup != null ? MeshGroup.name : "Nothing selected"));
  }
}
