/*
 * Lists the vehicles the player has claimed, one VehicleOwnershipPanel each, with a label when
 * there are none. Awake subscribes to VehicleOwnershipManagerClient's sync event. Invalidate asks
 * for a refresh on enable and after each unclaim. Each sync then rebinds pooled panels to the
 * owned vehicles and hides the spare ones.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[SDKScriptAttribute]
public class CharacterOptionsWindow : HurtMonoBehavior
{
    public Text NoClaimsLabel;
    public VehicleOwnershipPanel OwnershipPanelPrefab;
    
    private List<VehicleOwnershipPanel> _instancedPanels = new List<VehicleOwnershipPanel>();

    protected void Awake()
    {
        VehicleOwnershipManagerClient.Instance.OnSyncReceived += OnSyncReceived;
        VehicleOwnershipManagerClient.Instance.Invalidate();
    }

    private void OnDestroy()
    {
        // Unsubscribes only while a manager instance still exists.
        if (VehicleOwnershipManagerClient.HasInstance())
        {
            VehicleOwnershipManagerClient.Instance.OnSyncReceived -= OnSyncReceived;
        }
    }

    private void OnEnable()
    {
        GameObject focusedPlayer = GameManager.Instance.FocusedPlayer;

        if (focusedPlayer == null)
        {
            // Without a focused player, no refresh is requested.
            Debug.LogError("Attempted to open CharacterSlotsWindow but player was null!");
            return;
        }
        
        Invalidate();
    }

    public void UnclaimVehicle(int viewID)
    {
        VehicleOwnershipManagerClient.Instance.Unclaim(viewID);
        Invalidate();
    }

    private void Invalidate()
    {
        VehicleOwnershipManagerClient.Instance.Invalidate();
    }

    private void OnSyncReceived()
    {
        Dictionary<int, VehicleOwnershipClientData> ownedVehicles = VehicleOwnershipManagerClient.Instance.GetOwnedVehicles();

        NoClaimsLabel.gameObject.SetActive(ownedVehicles.Count == 0);

        var enume = ownedVehicles.GetEnumerator();
        int index = 0;
        while (enume.MoveNext())
        {
            VehicleOwnershipPanel panel;
            // Same as index >= Count: a panel is created only when the pool runs out, otherwise an
            // existing one is reused and reactivated.
            if (_instancedPanels.Count - 1 < index)
            {
                panel = Instantiate(OwnershipPanelPrefab, this.transform);
                _instancedPanels.Add(panel);
            }
            else
            {
                panel = _instancedPanels[index];
                panel.gameObject.SetActive(true);
            }
            panel.SetBoundVehicle(enume.Current.Key, enume.Current.Value);
            index++;
        }
        // The Dictionary enumerator is driven by hand, so it is disposed here.
        enume.Dispose();

        for (int i = ownedVehicles.Count; i < _instancedPanels.Count; i++)
        {
            _instancedPanels[i].gameObject.SetActive(false);
        }
    }
}
