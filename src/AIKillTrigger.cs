/*
 * Network-destroys any AI entity whose collider's own GameObject enters this trigger; colliders
 * without an AIEntity are ignored.
 */
using UnityEngine;

public class AIKillTrigger : HurtMonoBehavior
{
    private void OnTriggerEnter(UnityEngine.Collider collider)
    {
        var aiEntity = collider.GetComponent<AIEntity>();
        if (aiEntity)
        {
            Singleton<HNetworkManager>.Instance.NetDestroy(aiEntity.gameObject.HNetworkView());
        }
    }
}
