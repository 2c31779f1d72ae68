/*
 * Byte-level helpers for uLink bit streams: WriteBytes and ReadBytes move raw byte runs, and
 * ReadBitStreamFrameLease unpacks a length-prefixed nested stream, as written by
 * BitStreamPooled.WriteBitStream, into a per-frame pooled stream.
 */
using System;
using uLink;
using UnityEngine;
using BitStream = uLink.BitStream;

public static class BitStreamExtensions
{
    public static void WriteBytes(this BitStream stream, int count, byte[] buffer)
    {
        if (buffer == null)
        {
            UnityEngine.Debug.LogError("Buffer was null");
            return;
        }
        if (count > buffer.Length)
        {
            UnityEngine.Debug.LogError("Count was longer than buffer length");
            return;
        }
        // If count exceeds the buffer nothing is written at all, and a count of zero or less also
        // writes nothing.
        for (int i = 0; i < count; i++)
        {
            stream.WriteByte(buffer[i]);
        }
    }

    public static void ReadBytes(this BitStream stream, int count, byte[] buffer)
    {
        if (buffer == null)
        {
            UnityEngine.Debug.LogError("Buffer was null");
            return;
        }
        int before_count = count;
        if (count > buffer.Length)
        {
            UnityEngine.Debug.LogError("Buffer not big enough");
            count = buffer.Length;
        }
        if(count > stream.bytesRemaining)
        {
            UnityEngine.Debug.LogError("Count was longer than buffer length remaining. Count:" + count + " remaining length: " + stream.bytesRemaining);
            count = stream.bytesRemaining;
        }
        // Copying starts at the byte holding the current bit position, e.g. _bitIndex 24 starts at
        // byte 3, and a requested count of 4 then moves the index on by 32 bits.
        System.Array.Copy(stream._data, stream._bitIndex >> 3, buffer, 0, count);
        stream._bitIndex = stream._bitIndex + (before_count << 3);
    }

    public static BitStreamPooled ReadBitStreamFrameLease( this BitStream stream )
    {
        BitStreamPooled rpcBuffer = Singleton<HNetworkManager>.Instance.BitStreamPool.GetFrameLease();
        // The nested payload carries a UInt16 byte-length prefix; a prefix of 300 with only 120
        // bytes left logs an error and copies 120.
        int RPCSize = stream.ReadUInt16();
        if (RPCSize > stream.bytesRemaining)
        {
            UnityEngine.Debug.LogError("RPC size was longer than stream length remaining. Size:" + RPCSize + " remaining length: " + stream.bytesRemaining);
            RPCSize = Math.Max(0, stream.bytesRemaining);
        }
        // The lease's backing array is reused when it is large enough, otherwise replaced by one
        // of exactly RPCSize bytes.
        if (rpcBuffer.Stream._data == null || rpcBuffer.Stream._data.Length < RPCSize)
        {
            rpcBuffer.Stream._data = new byte[RPCSize];
        }
        rpcBuffer.Stream._bitCapacity = RPCSize * 8;
        stream.ReadFixed( rpcBuffer.Stream._data, 0, RPCSize );
        rpcBuffer.Stream.SetState( 0, RPCSize * 8, false );
        return rpcBuffer;
    }
}
