/*
 * Calls CheckPendingInits on the assigned EquipHandler every frame, and removes itself at Awake if
 * no handler is set.
 */
using UnityEngine;

[SDKScript]
public class EquipmentPendingInitChecker : MonoBehaviour 
{
    public EquippedHandlerBase EquipHandler;

    private void Awake()
    {
        if (EquipHandler == null)
        {
            Debug.LogWarning("EquipHandler reference hasn't been set for EquipmentPendingInitChecker" +
                             "\nDestroying EquipmentPendingInitChecker", gameObject);
            Destroy(this);
        }
    }

    private void Update()
    {
        EquipHandler.CheckPendingInits();
    }
}
