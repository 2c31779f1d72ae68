/*
 * Client window for an ownership stake. Each Think copies the OwnershipStakeClient target's state
 * into UI events, and user actions send authorise, rename and build-rank requests through that
 * target. Think shows fuel progress while TimeTilDeauth is positive and decay progress otherwise.
 * The territory name editor locks input while open and commits when focus leaves it. The rank
 * dropdown index is an offset from EClanRank.Recruit, both when read and when written.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class OwnershipStakeWindow : MachineWindow<OwnershipStakeClient>
{
	/// <summary>
	/// The entries are ordered so that index 0 maps to EClanRank.Recruit and each later index to
	/// the next rank.
	/// </summary>
	protected override void InitialiseInternal()
	{
		base.InitialiseInternal();
		this._territoryNameEditCanvasGroup = this.TerritoryNameEdit.GetComponent<CanvasGroup>();
		this.Invalidated += new VoidEventHandler(this.OnInvalidated);
		this.BuildPermissionDropdown.ClearOptions();
		List<string> rankOptions = new List<string>
		{
			"RECRUIT",
			"OFFICER",
			"OWNER"
		};
		this.BuildPermissionDropdown.AddOptions(rankOptions);
		this.BuildPermissionDropdown.onValueChanged.AddListener(new UnityAction<int>(this.OnMinBuildPermissionChanged));
	}

	/// <summary>
	/// A request is sent only when the rank differs, so the value OnInvalidated sets from the
	/// target's own rank is not sent back.
	/// </summary>
	public void OnMinBuildPermissionChanged(int index)
	{
		if (this.Target == null)
		{
			return;
		}
		EClanRank eclanRank = EClanRank.Recruit + index;
		if (eclanRank != this.Target.MinBuildRank)
		{
			this.Target.SetBuildPermissionRank(eclanRank);
		}
	}

	public override void Think()
	{
		// Commits a pending name edit once the field loses selection.
		if (this._updatingName && EventSystem.current.currentSelectedGameObject != this.TerritoryNameEdit.gameObject)
		{
			this.ChangeTerritoryName();
		}
		// Fuel bars show next-item progress against TimePerResource and the total remaining
		// against a full supply of 20 items; negative times display as zero.
		if (this.Target.TimeTilDeauth > 0f)
		{
			this.IsNotDestroying.SafeInvoke();
			this.NextAmberTimePercentage.SafeInvoke(this.Target.TimeTilNextResource / OwnershipStakeClient.TimePerResource);
			this.NextAmberTimeText.SafeInvoke(TimeSpan.FromSeconds(Math.Max(this.Target.TimeTilNextResource, 0f)).ToApproximateString(true));
			this.DeauthTimePercentage.SafeInvoke(this.Target.TimeTilDeauth / (OwnershipStakeClient.TimePerResource * 20f));
			this.DeauthTimeText.SafeInvoke(TimeSpan.FromSeconds(Math.Max(this.Target.TimeTilDeauth, 0f)).ToApproximateString(true));
			if (this.Target.IsAuthorised)
			{
				this.IsAuth.SafeInvoke();
			}
			else
			{
				this.IsNotAuth.SafeInvoke();
			}
			this.AllowBuildRankSet.Invoke(this.Target.IsAuthorised && this.Target.IsClanStake);
			return;
		}
		// In the decay view TimeTilDeauth is non-positive. With a DestroyTime of 10800, a value of
		// -2700 shows 1 - 2700/10800 = 0.75 and 8100 seconds remaining.
		this.IsDestroying.SafeInvoke();
		this.DestroyTimePercentage.SafeInvoke(1f - this.Target.TimeTilDeauth * -1f / OwnershipStakeClient.DestroyTime);
		this.DestroyTimeText.SafeInvoke(TimeSpan.FromSeconds(OwnershipStakeClient.DestroyTime + this.Target.TimeTilDeauth).ToApproximateString(true));
	}

	/// <summary>
	/// Hides the name editor and requests fresh territory status for each new target.
	/// </summary>
	public override void OnTargetSet(GameObject target)
	{
		base.OnTargetSet(target);
		this._territoryNameEditCanvasGroup.alpha = 0f;
		this.Target.UpdateTerritoryStatus();
	}

	private void OnInvalidated()
	{
		// An empty name shows the localised unnamed-territory label.
		if (string.IsNullOrEmpty(this.Target.TerritoryName))
		{
			this.TerritoryName.SafeInvoke(LocalizationUtilities.TryTranslation("UI/HUD/Unnamed Territory"));
		}
		else
		{
			this.TerritoryName.SafeInvoke(this.Target.TerritoryName);
		}
		this.AuthorisedNamesString.SafeInvoke(this.Target.AuthorizedPlayersClient);
		if (this.Target.IsClanStake)
		{
			this.BuildPermissionDropdown.value = (int)(this.Target.MinBuildRank - EClanRank.Recruit);
			this.BuildPermissionDropdown.RefreshShownValue();
		}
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
		// Refreshes the window at once instead of waiting for the server's update.
		this.Invalidated();
	}

	/// <summary>
	/// Shows the editor filled with the current name and focuses it; Think commits the edit when
	/// focus moves away.
	/// </summary>
	public void BeginTerritoryNameEdit()
	{
		this._territoryNameEditCanvasGroup.alpha = 1f;
		this.TerritoryNameEdit.text = this.Target.TerritoryName;
		Singleton<EventSystemManager>.Instance.SetActive(true);
		EventSystem.current.SetSelectedGameObject(this.TerritoryNameEdit.gameObject);
		this._updatingName = true;
	}

	public override bool ShouldLockInput()
	{
		return this._updatingName;
	}

	/// <summary>
	/// Blank text ends editing without sending anything; otherwise the name is sent and the editor
	/// is cleared and hidden.
	/// </summary>
	public void ChangeTerritoryName()
	{
		this._updatingName = false;
		string newName = this.TerritoryNameEdit.text;
		if (string.IsNullOrEmpty(newName))
		{
			return;
		}
		this.Target.ChangeTerritoryName(newName);
		this.TerritoryNameEdit.text = string.Empty;
		this._territoryNameEditCanvasGroup.alpha = 0f;
	}

	public StringEvent AuthorisedNamesString;

	public FloatEvent NextAmberTimePercentage;

	public StringEvent NextAmberTimeText;

	public FloatEvent DeauthTimePercentage;

	public StringEvent DeauthTimeText;

	public FloatEvent DestroyTimePercentage;

	public StringEvent DestroyTimeText;

	public StringEvent TerritoryName;

	public InputField TerritoryNameEdit;

	public UnityEvent IsDestroying;

	public UnityEvent IsNotDestroying;

	public UnityEvent IsAuth;

	public UnityEvent IsNotAuth;

	public BoolEvent AllowBuildRankSet;

	public Dropdown BuildPermissionDropdown;

	private CanvasGroup _territoryNameEditCanvasGroup;

	private bool _updatingName;
}
