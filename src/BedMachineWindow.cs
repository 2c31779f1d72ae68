/*
 * Drives the bed's UI panel from a BedMachineClient target. On each invalidation it chooses owner
 * and spawn-status texts, colours them green or red depending on primary status and local
 * ownership, and fires the owner or non-owner event. Think updates the countdown and buyback cost
 * every tick from the target's local respawn time.
 */
using UnityEngine;
using UnityEngine.Events;

public class BedMachineWindow : MachineWindow<BedMachineClient>
{
	public StringEvent OwnerNameString;
	public StringEvent SpawnActiveText;
	public StringEvent TimeToSpawn;
	public StringEvent BuybackCost;

	public UnityEvent LocalIsOwner;
	public UnityEvent LocalIsNotOwner;

	protected override void InitialiseInternal()
	{
		base.InitialiseInternal();
		Invalidated += OnInvalidated;
	}

	public override void OnTargetSet(GameObject target)
	{
		base.OnTargetSet(target);
		// The target may already hold synced data, so the panel is filled at once instead of
		// waiting for the next SyncData.
		OnInvalidated();
	}

	void OnInvalidated()
	{
		bool isMine = Target.IsMine();

		if (isMine == false)
		{
			// The translated text is itself a format string; it is wrapped in colour tags and then
			// formatted with the owner name below, so it must contain {0}.
			string ownedByTrans = string.Format("<color=#ff0000ff>{0}</color>",
				LocalizationUtilities.TryTranslation("UI/Bed/Owned By"));
			OwnerNameString.SafeInvoke(string.Format(ownedByTrans, Target.OwnerName));
		}
		else
		{
			OwnerNameString.SafeInvoke(
				"<color=#008000ff>" + LocalizationUtilities.TryTranslation("UI/Bed/OwnedByYou") + "</color>");
		}

		if (Target.IsPrimary)
		{
			string spawnType = isMine
				? LocalizationUtilities.TryTranslation("UI/Bed/SpawnActiveLocal")
				: string.Format(LocalizationUtilities.TryTranslation("UI/Bed/SpawnActiveRemote"), Target.OwnerName);

			SpawnActiveText.SafeInvoke("<color=#008000ff>" + spawnType + "</color>");
		}
		else
		{
			string spawnDisableType = isMine
				? LocalizationUtilities.TryTranslation("UI/Bed/SpawnNotActiveLocal")
				: string.Format(LocalizationUtilities.TryTranslation("UI/Bed/SpawnNotActiveRemote"), Target.OwnerName);

			SpawnActiveText.SafeInvoke("<color=#ff0000ff>" + spawnDisableType + "</color>");
		}
		
		if (isMine)
		{
			LocalIsOwner.SafeInvoke();
		}
		else
		{
			LocalIsNotOwner.SafeInvoke();
		}
	}

	public override void Think()
	{
		base.Think();

		if (Target != null)
		{
			// Rounded to whole seconds, so the cost below is computed from that rounded value; a
			// result of zero or less shows as available.
			var timeRemaining = Mathf.RoundToInt(Target.TimeSpawnAvailable - Time.time);
			if (timeRemaining > 0)
			{
				TimeToSpawn.SafeInvoke(string.Format(LocalizationUtilities.TryTranslation("Misc/SecondsFormat"), timeRemaining));
				BuybackCost.SafeInvoke(BedMachineServer.CalculateBuybackCost(timeRemaining).ToString());
			}
			else
			{
				TimeToSpawn.SafeInvoke(LocalizationUtilities.TryTranslation("UI/Available"));
				BuybackCost.SafeInvoke("0");
			}
		}
	}

	public void SetSpawn()
	{
		Target.SetSpawn();
	}
}
