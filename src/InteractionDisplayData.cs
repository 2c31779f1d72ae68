/*
 * Interaction state for a device, written to a bit stream in a light form of verb and blocked
 * reason or a full form adding hold times, item id, stack size and hold flag. Reading must use the
 * same flag as writing, since fields come back in write order.
 */
using System;
using uLink;
using UnityEngine;

[Serializable]
[SDKScript]
public class InteractionDisplayData
{
    public EInteractionVerb InteractionVerb;
    public EInteractionBlockedReason BlockedReason;
    public int ItemId;
    public int ItemStackSize;
    public float HoldStartTime;
    public float HoldEndTime;
    public bool HoldToUse;

    public void WriteInteractionData(BitStream data, bool light)
    {
        // Enums travel as single bytes, so only values 0 to 255 arrive unchanged.
        data.WriteByte((byte)InteractionVerb);
        data.WriteByte((byte)BlockedReason);
        if (!light)
        {
            var localTime = Time.time;

            // Hold times are sent relative to the sender's clock and rebuilt on the receiver's:
            // sender time 100 with HoldEndTime 103 sends 3, and a receiver at time 40 stores 43.
            data.WriteSingle(HoldStartTime - localTime);
            data.WriteSingle(HoldEndTime - localTime);
            data.WriteInt32(ItemId);
            // Stack size travels as 16 bits, so only sizes up to 32767 arrive unchanged.
            data.WriteInt16((short)ItemStackSize);
            data.WriteBoolean(HoldToUse);
        }
    }

    public void ReadInteractionData(BitStream data, bool light)
    {
        InteractionVerb = (EInteractionVerb)data.ReadByte();
        BlockedReason = (EInteractionBlockedReason)data.ReadByte();
        if (!light)
        {
            var localTime = Time.time;

            HoldStartTime = localTime + data.ReadSingle();
            HoldEndTime = localTime + data.ReadSingle();
            ItemId = data.ReadInt32();
            ItemStackSize = data.ReadInt16();
            HoldToUse = data.ReadBoolean();
        }
    }
        
}
