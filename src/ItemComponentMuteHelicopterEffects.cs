/*
 * Mutes a helicopter proxy's effects while this gear is set up, and unmutes them on teardown.
 */
using ParadoxNotion.Design;
using UnityEngine;
using uLink;
using BitStream = uLink.BitStream;

[Name("Vehicles/Mute Chopper Effects")]
public class ItemComponentMuteHelicopterEffects : ItemComponentBase
{
	public override ItemComponentBase Clone()
	{
		return new ItemComponentMuteHelicopterEffects();
	}

	public void CopyTo(ItemComponentMuteHelicopterEffects target)
	{
		ItemComponentMuteHelicopterEffects copyTarget = target as ItemComponentMuteHelicopterEffects;
		if (copyTarget == null)
		{
			Debug.LogError("Mismatching type in overriden copy method ItemComponentMuteHelicopterEffects");
		}
	}

	public override void Reset()
	{
	}

	public override void WriteFrequent(BitStream stream)
	{
	}

	public override void ReadFrequent(BitStream stream)
	{
	}

	public override void WriteFull(BitStream stream)
	{
	}

	public override void ReadFull(BitStream stream)
	{
	}

	public override void InitGear(GearSession session)
	{
		// Only the server's standard tick toggles the mute, so other execution sources leave
		// effects unchanged.
		if (session.ExecutionSource == EEventExecutionSource.StandardTickServer)
		{
			session.Handler.GetComponent<VehicleHelicopterProxy>().SetEffectsMute(mute: true);
		}
	}

	public override void TeardownGear(GearSession session)
	{
		if (session.ExecutionSource == EEventExecutionSource.StandardTickServer)
		{
			// Mirrors InitGear, so each mute on setup is undone on teardown.
			session.Handler.GetComponent<VehicleHelicopterProxy>().SetEffectsMute(mute: false);
		}
	}
}
