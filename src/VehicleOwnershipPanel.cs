/*
 * Shows a vehicle's translated type in upper case and binds the unclaim button to that vehicle's
 * view ID.
 */
using UnityEngine;
using UnityEngine.UI;

[SDKScript]
public class VehicleOwnershipPanel : MonoBehaviour
{
    public Text VehicleTypeLabel;
    public Button UnclaimButton;

    VehicleOwnershipClientData _ownershipData;

    public void SetBoundVehicle(int viewID, VehicleOwnershipClientData data)
    {
        // Null data leaves the previous binding in place.
        if (data == null)
            return;

        _ownershipData = data;

        VehicleTypeLabel.text = LocalizationUtilities.TryTranslation(data.TypeKey).ToUpper();
        // Old listeners are removed first so rebinding does not stack unclaim calls for earlier
        // vehicles.
        UnclaimButton.onClick.RemoveAllListeners();
        UnclaimButton.onClick.AddListener(delegate
                                          {
                                              Singleton<VehicleOwnershipManagerClient>.Instance.Unclaim(viewID);
                                          });
    }
}
