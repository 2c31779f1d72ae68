using uLink;
using System.Collections.Generic;
using UnityEngine;
using BitStream = uLink.BitStream;
using Network = uLink.Network;
using NetworkMessageInfo = uLink.NetworkMessageInfo;
using RPC = uLink.RPC;
using RPCMode = uLink.RPCMode;

/// <summary>
/// Shared base for server-run machines: holds power state, ticks through Think, and mirrors its
/// saved state to clients with a buffered RPC.
/// </summary>
public abstract class BaseMachine<T> : SlowUpdaterRefTracked<T>, IMachine, IComponentSerializable where T : SlowUpdaterRefTracked<T> {

	private bool __powered;

	public float UnpoweredThinkCoefficient = 0.25f;

	private List<IClientMachineComponent> _components;

	public VoidEventHandler Invalidated { get; set; }

    public bool Powered {

		get {

			return this.__powered;

		}

		set {

			// Setting the same value again does nothing, so OnPowerSet and the network update only
			// run on a real change.
			if (this.__powered != value) {

				this.__powered = value;
				this.OnPowerSet();

			}

		}

	}

	public EntityStats Stats { get; private set; }

	public Inventory Storage { get; private set; }

	public MemoryObject MemoryObject { get; private set; }

	public IUsable Usable { get; private set; }

	public IUsableClient UsableClient { get; private set; }

	protected virtual void Awake() {

		this.MemoryObject = this.GetComponent<MemoryObject>();
		this.Stats = this.GetComponent<EntityStats>();
		this.Storage = this.gameObject.GetComponent<Inventory>();
		this.Usable = this.gameObject.GetComponentByInterface<IUsable>();
		this.UsableClient = this.gameObject.GetComponentByInterface<IUsableClient>();
		// Child components are collected once here, so components added later never receive power
		// or machine messages.
		this._components = new List<IClientMachineComponent>(this.gameObject.GetComponentsByInterfaceInChildren<IClientMachineComponent>(false));

	}

	protected override void OnNetInstantiate() {

		base.OnNetInstantiate();

		// Only the server pushes state; clients wait for the buffered UpdateStateClient call.
		if (Network.isServer)
			this.InvalidateServer();

	}

	protected void SendMessageToComponents(EMachineMessage message, object param = null) {

		for (int i = 0; i < this._components.Count; i++)
			this._components[i].SendMachineMessage(message, param);

	}

	protected void SetComponentsPowered(bool powered) {

		for (int i = 0; i < this._components.Count; i++)
			this._components[i].SetPowered(powered);

	}

	public override float SlowUpdate(float tickSizes) {

		// An unpowered machine keeps thinking at a reduced rate, 0.25 of normal by default.
		this.ThinkCoefficient = this.Powered ? 1f : this.UnpoweredThinkCoefficient;

		if (this.Stats)
			this.Stats.ThinkCoefficient = this.ThinkCoefficient;

		return this.Think(tickSizes);

	}

	protected abstract float Think(float tickSize);

	/// <summary>
	/// Writes the full state and replaces the earlier buffered update, so a joining client gets
	/// only the latest state.
	/// </summary>
	protected virtual void InvalidateServer() {

		// Send off the update to all clients 
		var data = Singleton<HNetworkManager>.Instance.BitStreamPool.GetBufferedRPCLease(97);
		this.SerializeServerToClient(data.Stream);

		// Without removing the old call, every state change would pile up in the buffer and be
		// replayed to new clients in order.
		this.RemoveRPCsByName("UpdateStateClient");
		this.RPCS("UpdateStateClient", RPCMode.OthersExceptOwnerBuffered, true, data);

	}

	[RPC]
	protected void UpdateStateClient(BitStream stream) {

        this.DeSerializeServerToClient(stream);

        if (this.Invalidated != null)
			this.Invalidated();

	}

	/// <summary>
	/// Used when the client needs an update of the current machine state from the server.
	/// </summary>
	public virtual void SerializeServerToClient(BitStream stream) {

		// By default the network state equals the save state, so subclasses that extend one extend
		// both.
		this.SerializeForSave(stream);

	}

	/// <summary>
	/// Used when the client needs an update of the current machine state from the server.
	/// </summary>
	public virtual void DeSerializeServerToClient(BitStream stream) {

		this.DeSerializeForSave(stream);

	}

	/// <summary>
	/// Used only to serialize the save data, such as upon save or when clients retrieve initial state i.e. OnNetInstantiate.
	/// </summary>
	public virtual void SerializeForSave(BitStream stream) {

		stream.WriteBoolean(this.Powered);

	}

	/// <summary>
	/// Used only to deserialize the save data, such as upon save or when clients retrieve initial state i.e. OnNetInstantiate.
	/// </summary>
	public virtual void DeSerializeForSave(BitStream stream) {
		// Assigning through the property runs OnPowerSet on a change, so components are also told
		// the power state directly even when it did not change.
		this.Powered = stream.ReadBoolean();
		this.SetComponentsPowered(Powered);

	}

	public void TogglePoweredClient() {

		this.RPC("SetPoweredServer", RPCMode.Server, !this.Powered);

	}

	public void SetPoweredClient(bool powered) {

		this.RPC("SetPoweredServer", RPCMode.Server, powered);

	}

	[RPC]
	protected void SetPoweredServer(bool powered, NetworkMessageInfo info) {
		// Requests that match the current state are dropped before the authority check, without
		// logging.
		if (powered == this.Powered) {
			return;
		}
		// Check if the player is allowed to send this message
		if (!HasAuthority(info.sender)) {
			Debug.Log("Client trying to do something its not allowed. 18");
			return;
		}
		// check if the performed action is valid
		if (!this.CanBePower(powered)) {
			return;
		}
		this.Powered = powered;

	}

	protected virtual bool CanBePower(bool value) {
		return true;
	}

	protected virtual void OnPowerSet() {

		if (Network.isServer)
			this.InvalidateServer();

	}

	protected virtual void BroadcastAlert(string alert) {

		// On a client the alert goes only to the local player; on the server it goes to everyone
		// currently using the machine.
		if (!Network.isServer) {
			Singleton<AlertManager>.Instance.GenericTextClient(alert);
			return;
		}

		IEnumerator<WorldItemInteractServer> enumerator = this.Usable.GetCurrentlyUsingEnumerator();
		while (enumerator.MoveNext()) {

			Singleton<AlertManager>.Instance.GenericTextNotificationServer(alert, enumerator.Current.Owner);

		}

	}
}
