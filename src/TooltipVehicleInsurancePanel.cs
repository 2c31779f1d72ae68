/*
 * Describes the insurance state of the vehicle type an item claims for. SetData stores the claimed
 * type and the first owned vehicle of that type from the client ownership manager. LateUpdate then
 * rebuilds the text every frame from that cached entry, so changes to that vehicle's dead or
 * self-destruct state show while the tooltip is open.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TooltipVehicleInsurancePanel : TooltipPanelBase
{
    public Text OwnershipContextPanel;

    private VehicleOwnershipClientData _data;

    private string _type;

    public override EToolTipPanel GetPanelType()
    {
        return EToolTipPanel.VehicleInsurance;
    }

    public override bool SetData(IItemComponentObject instance, IItemComponentObject toCompare)
    {
        ItemComponentVehicleInsuranceClaimer insuranceClaimer = instance.GetComponent<ItemComponentVehicleInsuranceClaimer>(false);
        if (insuranceClaimer == null)
        {
            this._type = null;
            return false;
        }
        this._type = insuranceClaimer.VehicleType;
        this._data = null;
        // Stops at the first owned vehicle whose TypeKey matches. With no match, _data stays null
        // and the no-claim text is shown.
        foreach (KeyValuePair<int, VehicleOwnershipClientData> ownedVehicle in Singleton<VehicleOwnershipManagerClient>.Instance.GetOwnedVehicles())
        {
            if (ownedVehicle.Value.TypeKey == insuranceClaimer.VehicleType)
            {
                this._data = ownedVehicle.Value;
                break;
            }
        }
        return true;
    }

    private void LateUpdate()
    {
        // The branches are checked in order: no vehicle, then dead, then a pending self-destruct,
        // then alive.
        if (this._data == null)
        {
            if (string.IsNullOrEmpty(this._type))
            {
                this.OwnershipContextPanel.text = "THIS SHOULDNT HAPPEN, SHOWING TOOLTIPVEHICLEINSURANCEPANEL IN WRONG CONTEXT";
            }
            else
            {
                this.OwnershipContextPanel.text = string.Format(LocalizationUtilities.TryTranslation("UI/Vehicles/Insurance No Claim Of Type Format"), LocalizationUtilities.TryTranslation(this._type));
            }
        }
        else if (this._data.Dead)
        {
            this.OwnershipContextPanel.text = string.Format(LocalizationUtilities.TryTranslation("UI/Vehicles/Insurance Claim Type Format"), LocalizationUtilities.TryTranslation(this._type));
        }
        else if (this._data.SelfDestructTime > 0f)
        {
            double serverTime = uLink.NetworkTime.serverTime;
            // Seconds left is SelfDestructTime minus the current server time, cut to an int. A
            // self-destruct at 1000.0 seen at 940.4 shows 59 seconds.
            double secondsLeft = (double)this._data.SelfDestructTime - serverTime;
            this.OwnershipContextPanel.text = string.Format(LocalizationUtilities.TryTranslation("UI/Vehicles/Insurance Self Destruct Wait Format"), LocalizationUtilities.TryTranslation(this._type), LocalizationUtilities.GetTimespanText((int)secondsLeft));
        }
        else
        {
            this.OwnershipContextPanel.text = string.Format(LocalizationUtilities.TryTranslation("UI/Vehicles/Insurance Claim Type Alive Format"), LocalizationUtilities.TryTranslation(this._type));
        }
    }
}
