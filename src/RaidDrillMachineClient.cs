/*
 * Client-side view of the raid drill. It fills its fields from the server's state stream, passes
 * temperature and speed to its components on each Think, and sends power, RPM and unjam requests
 * to the server by RPC. Until the first state sync arrives, RPM changes are refused.
 */
using UnityEngine;

public class RaidDrillMachineClient : BaseMachine<RaidDrillMachineClient>
{
    public GameObject Drillbit;

    public RaidDrillConfiguration Configuration;

    public float           Temperature = 0;
    public float           NextFuelConsumption;
    public float           FuelPerSecond;
    public float           RPM = 0;
    public float           TargetRpm;
    public float           DamageEfficiency = 0;
    public ERaidDrillJamChance JamChance;
    public bool            Jammed;
    public bool HasReceivedSync;

    public override void DeSerializeServerToClient(uLink.BitStream stream)
    {
        // Set before the reads so SetTargetRPM is allowed from now on; OnNetInstantiate clears it
        // again.
        HasReceivedSync = true;
        base.DeSerializeServerToClient(stream);

        // Fields are read in a fixed order, and any change to it must be matched by the writer.
        // SetJammed only messages components when the jammed state actually changes.
        SetJammed(stream.ReadBoolean());
        NextFuelConsumption = stream.ReadSingle();
        FuelPerSecond       = stream.ReadSingle();
        Temperature         = stream.ReadSingle();
        RPM                 = stream.ReadSingle();
        TargetRpm           = stream.ReadSingle();
        DamageEfficiency    = stream.ReadSingle();
        JamChance           = (ERaidDrillJamChance) stream.ReadByte();
        // The last boolean in the stream shows or hides the drill bit model.
        Drillbit.SetActive(stream.ReadBoolean());

        // Listeners are told only after every field has been updated.
        if (Invalidated != null)
        {
            Invalidated();
        }
    }

    protected override void OnNetInstantiate()
    {
        HasReceivedSync = false;
        base.OnNetInstantiate();
    }

    private void SetJammed(bool jammed)
    {
        if (jammed == Jammed)
        {
            return;
        }

        Jammed = jammed;
        SendMessageToComponents(Jammed ? EMachineMessage.Jammed : EMachineMessage.Unjammed, null);
    }

    protected override float Think(float tickSize)
    {
        SendMessageToComponents(EMachineMessage.Temperature, Temperature);
        SendMessageToComponents(EMachineMessage.Speed, RPM);

        
        // Counts the fuel timer down locally between syncs and stops it at zero.
        if (Powered)
        {
            NextFuelConsumption -= tickSize;
            NextFuelConsumption = Mathf.Max(0, NextFuelConsumption);
        }

        return 0.01f;
    }

    public void SetPowered(bool powered)
    {
        // Power requests are blocked on the client while jammed and show an alert instead.
        if (Jammed)
        {
            AlertManager.Instance.GenericTextClient("Machines/Machine Actions/Jammed");
            return;
        }

        RPC("RaidDrillTogglePower", uLink.RPCMode.Server, powered);
    }

    public void SetTargetRPM(float val)
    {
        if (!HasReceivedSync)
        {
            Debug.LogWarning("Attempting to set RPM but hasn't received any state sync from the server yet?");
            return;
        }

        if (Jammed)
        {
            AlertManager.Instance.GenericTextClient("Machines/Machine Actions/Jammed");
            return;
        }

        // The new target is shown locally at once; the server clamps the value it stores to
        // RPMRange.
        TargetRpm = val;
        RPC("RaidDrillSetRPM", uLink.NetworkPlayer.server, val);
    }

    public void AttemptUnjam()
    {
        RPC("AttemptUnjam", uLink.NetworkPlayer.server);
    }
    
}
