/*
 * Window for a VehicleProxyBase target. Think refreshes ownership, destroy timer, storage and
 * health from Target on each call. The claim and reset buttons show only while the vehicle has no
 * owner.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class VehicleWindow : MachineWindow<VehicleProxyBase>
{
    public Slider HealthSlider;
    public Text HealthLabel;
    public Button ClaimButton;
    public Text ClaimText;
    public DisplaySlotProxy ClaimCostDisplay;
    public Button ResetDestroyTimeButton;
    public Text DestroyTimerLabel;

    bool _showingInventory;

    public UnityEvent StorageEnabled;
    public UnityEvent StorageDisabled;

    public override void OnTargetSet(GameObject target)
    {
        base.OnTargetSet(target);

        if (Target != null)
        {
            Target.Invalidate();
        }

        // The cost display is read from the target argument's own component, and it shows the
        // vehicle's insurance cost in the amber item.
        var vehicle = target.GetComponent<VehicleProxyBase>();
        if (vehicle != null)
        {
            ClaimCostDisplay.Slot.SetGenerator(Singleton<RuntimeAssetManager>.Instance.RefList.AmberItem, vehicle.InsuranceCost);
        }
    }

    public override void Think()
    {
        var owner = Target.Owner;

        // A non-empty owner means the vehicle is claimed. The text shows who owns it, and claiming
        // and timer reset are hidden.
        if (!string.IsNullOrEmpty(owner))
        {
            var claimedByPlayerText = LocalizationUtilities.TryTranslation("UI/Vehicles/Claimed By Player");
            ClaimText.gameObject.SetActive(true);
            ClaimText.text = string.Format(claimedByPlayerText, owner).ToUpper();
            ClaimButton.gameObject.SetActive(false);
            ResetDestroyTimeButton.gameObject.SetActive(false);
        }
        else
        {
            ClaimButton.gameObject.SetActive(true);
            ClaimText.gameObject.SetActive(false);
            ResetDestroyTimeButton.gameObject.SetActive(true);
        }

        // A positive DestroyTime is a server-time deadline. For example, a deadline of 3600 at
        // server time 3000 leaves 600 seconds.
        if (Target.DestroyTime > 0)
        {
            float s = (float)uLink.NetworkTime.serverTime;
            float totalSecondsLeft = Target.DestroyTime - s;
            DestroyTimerLabel.text = string.Format(LocalizationUtilities.TryTranslation("UI/Destroy Timer Format"), LocalizationUtilities.GetTimespanText((int)totalSecondsLeft));
        }
        else
        {
            DestroyTimerLabel.text = string.Empty;
        }

        // Storage counts as usable only when capacity goes beyond the UI slot offset. One of the
        // two events fires on every Think.
        if (Target.Storage.Capacity > Target.Storage.UISlotOffset)
        {
            StorageEnabled.SafeInvoke();
        }
        else
        {
            StorageDisabled.SafeInvoke();
        }

        if (HealthSlider != null)
        {
            var normalized = Target.NormalizedHealth;
            HealthSlider.value = normalized;

            if (HealthLabel != null)
            {
                // The percent is floored, so 0.756 shows "75% HP".
                HealthLabel.text = string.Format("{0}% HP", Mathf.Floor(normalized*100f));
            }
        }
    }

    public void ToggleClaim()
    {
        Target.TryClaim();
        Target.Invalidate();
    }

    public void ResetDestroyTimer()
    {
        Target.ResetDestroyTimer();
    }
}
