/*
 * UI window for an OwnershipStakeClient territory marker. It toggles the local player's
 * authorization and edits the minimum build rank through a three-entry dropdown. Whenever
 * Invalidated fires, it refreshes the name, the authorized players and the rank. Think raises the
 * authorised or unauthorised event and shows accumulated PVP points, and OnTargetSet binds the
 * proxy, stats and child item slot to the chosen marker.
 */
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

public class TerritoryControlMarkerWindow : MachineWindow<global::OwnershipStakeClient>
{
    public StringEvent AuthorisedNamesString;
    public StringEvent TerritoryName;
    public UnityEvent IsAuth;
    public UnityEvent IsNotAuth;

    public Dropdown BuildPermissionDropdown;

    public StringEvent PVPPointAccumulator;

    private TerritoryControlMarkerProxy _controlMarkerProxy;

    private EntityStats _stats;

    public void ClaimPoints()
    {
        this._controlMarkerProxy.ClaimPoints();
    }

    public void ToggleAuth()
    {
        if (this.Target.IsAuthorised)
        {
            this.Target.DeauthorizeMe();
        }
        else
        {
            this.Target.AuthorizeMe();
        }
        // Raising Invalidated refreshes the shown names and rank straight after the request.
        Invalidated.Invoke();
    }

    protected override void InitialiseInternal()
    {
        base.InitialiseInternal();
        Invalidated += OnInvalidated;

        BuildPermissionDropdown.ClearOptions();
        var options = new List<string>()
        {
            "RECRUIT",
            "OFFICER",
            "OWNER"
        };
        BuildPermissionDropdown.AddOptions(options);
        BuildPermissionDropdown.onValueChanged.AddListener(this.OnMinBuildPermissionChanged);
    }

    public void OnMinBuildPermissionChanged(int index)
    {
        if (this.Target == null)
            return;
        // Dropdown indexes map to ranks offset by 2: RECRUIT at index 0 is rank value 2 and OWNER
        // at index 2 is rank value 4. OnInvalidated applies the reverse mapping.
        var rank = (global::EClanRank)(index + 2);
        // Assigning the dropdown value in OnInvalidated also raises onValueChanged; this
        // comparison keeps that from sending the same rank back.
        if (rank != this.Target.MinBuildRank)
        {
            this.Target.SetBuildPermissionRank(rank);
        }
    }

    public override void Think()
    {
        if (this.Target.IsAuthorised)
        {
            IsAuth.SafeInvoke();
        }
        else
        {
            IsNotAuth.SafeInvoke();
        }

        if(this._controlMarkerProxy == null)
            return;

        PVPPointAccumulator.SafeInvoke(this._controlMarkerProxy.PVPPointsAccum.ToString());
    }

    public override void OnTargetSet(GameObject target)
    {
        base.OnTargetSet(target);
        this._controlMarkerProxy =
            target.GetComponent<TerritoryControlMarkerProxy>();
        this._stats = target.GetComponent<EntityStats>();
        this.Target.UpdateTerritoryStatus();

        ItemSlot slot      = GetComponentInChildren<ItemSlot>();
        slot.SetStorage(Target.Storage);

    }

    private void OnInvalidated()
    {
        // A null or empty name falls back to the localized unnamed-territory label.
        if (string.IsNullOrEmpty(Target.TerritoryName))
        {
            TerritoryName.SafeInvoke(LocalizationUtilities.TryTranslation("UI/HUD/Unnamed Territory"));
        }
        else
        {
            TerritoryName.SafeInvoke(Target.TerritoryName);
        }
        AuthorisedNamesString.SafeInvoke(Target.AuthorizedPlayersClient);

        this.BuildPermissionDropdown.value = (int)this.Target.MinBuildRank - 2;
        this.BuildPermissionDropdown.RefreshShownValue();
    }

    public void ToggleAuthorize()
    {
        if (this.Target.IsAuthorised)
        {
            this.Target.DeauthorizeMe();
        }
        else
        {
            this.Target.AuthorizeMe();
        }
        Invalidated.Invoke();
    }
}
