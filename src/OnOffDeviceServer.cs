/*
 * Server component that toggles a Powered flag each time its usable device is used. Each change is
 * sent to other peers as one buffered RPCSync, and the flag persists through save and load.
 */
using UnityEngine;

public class OnOffDeviceServer : SlowUpdater, IComponentSerializable
{
	public bool Powered { get; set; }
	private BaseUsableDevice _usable;

	public virtual void Awake()
	{
		_usable = GetComponent<BaseUsableDevice>();
		_usable.OnBeginUseEvent += StartUse;
	}

	public override void NetworkStart()
	{
		// Reset directly, without an RPC, so clients are not sent this initial off state.
		Powered = false;
	}

	public virtual void StartUse(WorldItemInteractServer usedBy)
	{
		SetPowered(!Powered);
	}

	protected void SetPowered(bool powered)
	{
		// Repeated values send nothing, so the buffered sync only ever holds the latest change.
		if (powered == Powered)
			return;

		Powered = powered;

		RemoveRPCsByName("RPCSync");
		this.RPC("RPCSync", uLink.RPCMode.OthersBuffered, Powered);
	}

	public void SerializeForSave(uLink.BitStream stream)
	{
		stream.WriteBoolean(Powered);
	}

	public void DeSerializeForSave(uLink.BitStream stream)
	{
		// Loading goes through SetPowered, so a restored on state also reaches clients.
		SetPowered(stream.ReadBoolean());
	}
}
