/*
 * Holds one tick of player input and packs it for uLink streams. Sixteen flags go into a 16-bit
 * value, then a byte carries the hotbar slot and SecondaryTrigger, then the direction vector.
 * ReadFromStream must read the same three pieces in the same order and bit positions.
 */
using uLink;
using UnityEngine;

#pragma warning disable 1591

namespace Hurtworld
{
    [System.Serializable]
    [SDKScript]
    public struct InputControls
    {
        public bool Forward;
        public bool Backward;
        public bool StrafeLeft;
        public bool StrafeRight;

        public bool Jump;
        public bool Crouch;
        public bool Sprint;

        public bool Primary;
        public bool Secondary;
        public byte DesiredHotbarSlot;
        public bool DropItem;
        public bool Reload;
        public bool Headlook;
        public bool Use;
        public bool ChangePerspective;

        /// <summary>
        /// The aim direction, which the character motor turns into its rotation caches.
        /// </summary>
        public Vector3 DirectionVector;

        public bool PrimaryTrigger;
        public bool SprintTrigger;
        public bool SecondaryTrigger;

        public static void WriteToStream(uLink.BitStream stream, ref InputControls input)
        {
            int wBuffer = 0;
            // Bit n holds one flag, from Forward at bit 0 to SprintTrigger at bit 15. With bit 15
            // set, the cast to short is negative but keeps all sixteen bits.
            wBuffer |= (input.Forward ? 1 : 0) << 0;
            wBuffer |= (input.Backward ? 1 : 0) << 1;
            wBuffer |= (input.StrafeLeft ? 1 : 0) << 2;
            wBuffer |= (input.StrafeRight ? 1 : 0) << 3;
            wBuffer |= (input.Jump ? 1 : 0) << 4;
            wBuffer |= (input.Crouch ? 1 : 0) << 5;
            wBuffer |= (input.Sprint ? 1 : 0) << 6;
            wBuffer |= (input.Primary ? 1 : 0) << 7;
            wBuffer |= (input.Secondary ? 1 : 0) << 8;
            wBuffer |= (input.DropItem ? 1 : 0) << 9;
            wBuffer |= (input.Reload ? 1 : 0) << 10;
            wBuffer |= (input.Headlook ? 1 : 0) << 11;
            wBuffer |= (input.Use ? 1 : 0) << 12;
            wBuffer |= (input.ChangePerspective ? 1 : 0) << 13;
            wBuffer |= (input.PrimaryTrigger ? 1 : 0) << 14;
            wBuffer |= (input.SprintTrigger ? 1 : 0) << 15;
            stream.WriteInt16((short)wBuffer);

            int wBuffer2 = 0;
            // The slot sits in the low bits and SecondaryTrigger at bit 3, since 4-1 is 3.
            wBuffer2 |= input.DesiredHotbarSlot;
            wBuffer2 |= (input.SecondaryTrigger ? 1 : 0) << 4-1;

            stream.WriteByte((byte) wBuffer2);
            stream.WriteVector3(input.DirectionVector);
        }

        public static void ReadFromStream(uLink.BitStream stream, ref InputControls result)
        {
            // ReadInt16 sign-extends only into bits 16 and up, so each mask below still tests its
            // own bit.
            int wBuffer = stream.ReadInt16();
            result.Forward = ((wBuffer & (1 << 0)) > 0);
            result.Backward = ((wBuffer & (1 << 1)) > 0);
            result.StrafeLeft = ((wBuffer & (1 << 2)) > 0);
            result.StrafeRight = ((wBuffer & (1 << 3)) > 0);
            result.Jump = ((wBuffer & (1 << 4)) > 0);
            result.Crouch = ((wBuffer & (1 << 5)) > 0);
            result.Sprint = ((wBuffer & (1 << 6)) > 0);
            result.Primary = ((wBuffer & (1 << 7)) > 0);
            result.Secondary = ((wBuffer & (1 << 8)) > 0);
            result.DropItem = ((wBuffer & (1 << 9)) > 0);
            result.Reload = ((wBuffer & (1 << 10)) > 0);
            result.Headlook = ((wBuffer & (1 << 11)) > 0);
            result.Use = ((wBuffer & (1 << 12)) > 0);
            result.ChangePerspective = ((wBuffer & (1 << 13)) > 0);
            result.PrimaryTrigger = ((wBuffer & (1 << 14)) > 0);
            result.SprintTrigger = ((wBuffer & (1 << 15)) > 0);

            int wBuffer2 = stream.ReadByte();
            // Only the low three bits form the slot, so slot values 0 to 7 round-trip.
            result.DesiredHotbarSlot = (byte) (wBuffer2 & ((1 << 3) - 1));
            result.SecondaryTrigger = ((wBuffer2 & (1 << 4-1)) > 0);
            result.DirectionVector = stream.ReadVector3();
        }
    }
}
