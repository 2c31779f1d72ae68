/*
 * When the object is net-destroyed on the server, creates one Item and spawns it at PositionOffset
 * turned by the object's rotation. Probability 0.25 drops only when Random.value is below 0.25,
 * about one time in four.
 */
using UnityEngine;
using uLink;

public class DropWorldItemOnDestroy : HurtMonoBehavior
{
    public ItemGeneratorAsset Item;
    public Vector3 PositionOffset = new Vector3(0f, 1f, 0f);
    public float Probability = 1f;
    public void OnNetDestroy()
    {
        if (uLink.Network.isServer && Item != null && Probability > Random.value)
        {
            ItemObject inst = Singleton<GlobalItemManager>.Instance.CreateItem(Item, 1);
            WorldItemServer.SpawnWorldItem(inst, transform.position + transform.rotation * PositionOffset);
        }
    }
}
