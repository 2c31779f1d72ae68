/*
 * Sets up a light on a vehicle bone while this item is fitted as gear, using the color, level and
 * flags stored here. Both setup and removal run on every session source except the standard server
 * tick, so the light is purely visual. TargetBone is the handle for both calls. None of the fields
 * is sent over the network.
 */
using ParadoxNotion.Design;
using UnityEngine;

[Name("Vehicles/Vehicle Light")]
public class ItemComponentVehicleLight : ItemComponentBase
{
	public BoneReference TargetBone;

	/// <summary>
	/// Reset sets this to default(Color), all channels zero, not to this white default.
	/// </summary>
	public Color EmissionColor = Color.white;

	/// <summary>
	/// The Range attribute limits the inspector slider to 0 through 1. It does not clamp values set
	/// in code.
	/// </summary>
	[Range(0f, 1f)]
	public float EmissionLevel = 0.25f;

	public bool IsBrakeLight;

	public bool DisableRendererWhenUnpowered;

	private VehicleLight _light;

	private Transform _cheekyBoneRef;

	public override ItemComponentBase Clone()
	{
		ItemComponentVehicleLight clone = new ItemComponentVehicleLight();
		clone.TargetBone = TargetBone;
		clone.EmissionColor = EmissionColor;
		clone.EmissionLevel = EmissionLevel;
		clone.IsBrakeLight = IsBrakeLight;
		clone.DisableRendererWhenUnpowered = DisableRendererWhenUnpowered;
		clone._light = _light;
		clone._cheekyBoneRef = _cheekyBoneRef;
		return clone;
	}

	public void CopyTo(ItemComponentVehicleLight target)
	{
		ItemComponentVehicleLight itemComponentVehicleLight = target as ItemComponentVehicleLight;
		if (itemComponentVehicleLight == null)
		{
			UnityEngine.Debug.LogError("Mismatching type in overriden copy method ItemComponentVehicleLight");
			return;
		}
		itemComponentVehicleLight.TargetBone = TargetBone.TryClone();
		itemComponentVehicleLight.EmissionColor = EmissionColor;
		itemComponentVehicleLight.EmissionLevel = EmissionLevel;
		itemComponentVehicleLight.IsBrakeLight = IsBrakeLight;
		itemComponentVehicleLight.DisableRendererWhenUnpowered = DisableRendererWhenUnpowered;
		itemComponentVehicleLight._light = _light.TryClone();
		itemComponentVehicleLight._cheekyBoneRef = _cheekyBoneRef.TryClone();
	}

	public override void Reset()
	{
		TargetBone = null;
		EmissionColor = default(Color);
		EmissionLevel = 0f;
		IsBrakeLight = false;
		DisableRendererWhenUnpowered = false;
		_light = null;
		_cheekyBoneRef = null;
	}

	public override void WriteFrequent(uLink.BitStream stream)
	{
	}

	public override void ReadFrequent(uLink.BitStream stream)
	{
	}

	public override void WriteFull(uLink.BitStream stream)
	{
	}

	public override void ReadFull(uLink.BitStream stream)
	{
	}

	/// <summary>
	/// This check is the opposite of the engine-style parts: any source other than the server tick
	/// sets up the light.
	/// </summary>
	public override void InitGear(GearSession session)
	{
		if (session.ExecutionSource != EEventExecutionSource.StandardTickServer)
		{
			session.Handler.RefCache.VehicleAttachmentManager.SetupLight(TargetBone, EmissionColor, EmissionLevel, IsBrakeLight, DisableRendererWhenUnpowered);
		}
	}

	/// <summary>
	/// Removal goes by TargetBone alone, so the bone must match the one used in setup.
	/// </summary>
	public override void TeardownGear(GearSession session)
	{
		if (session.ExecutionSource != EEventExecutionSource.StandardTickServer)
		{
			session.Handler.RefCache.VehicleAttachmentManager.RemoveLight(TargetBone);
		}
	}
}
