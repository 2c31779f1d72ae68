/*
 * Wraps one uLink BitStream with the bookkeeping BitStreamPool needs: whether it is a frame lease,
 * a reference count and the SourceId it was leased for. It also writes payloads into its stream
 * and, through the static WriteRPCHeader, fills in an 8-byte RPC header at the front of a finished
 * stream.
 */
using System;
using uLink;
using UnityEngine;
using Object = UnityEngine.Object;
using BitStream = uLink.BitStream;

public class BitStreamPooled
{
    public BitStream Stream;
    public bool FrameLease;
    public object[] ArgsBuffer;
    public int ReferenceCount;
    public int SourceId;
    public bool IsWild;

    private const int PLACEHOLDER_HEADER = 128711337;

    public BitStreamPooled()
    {
        Stream = new BitStream( false );
        ArgsBuffer = new object[] { Stream };
        Stream.RefCount = 1;
        ReferenceCount = 0;
    }

    public void Clear()
    {
        Stream.Reset();
        ReferenceCount = 0;
        Stream.RefCount = 1;
    }

    public void WriteArgs( object[] args )
    {
        for (int x = 0; x < args.Length; x++)
        {
            Stream.WriteObject(args[x]);
        }
    }

    public void AddReference()
    {
        ReferenceCount++;
    }

    /// <summary>
    /// Frame leases always count as referenced, whatever ReferenceCount says.
    /// </summary>
    public bool HasReference()
    {
        return FrameLease || ReferenceCount > 0;
    }

    public void RemoveReference()
    {
        ReferenceCount--;
    }

    public void WriteBytesFixed( byte[] bytes, int length, int offset = 0 )
    {
        Stream.WriteFixed( bytes, offset, length );
    }

    public void WriteBytesFixed( ArraySegment<byte> segment )
    {
        Stream.WriteFixed( segment.Array, segment.Offset, segment.Count );
    }

    public void WriteBitStream( BitStream stream )
    {
        // A UInt16 byte-length prefix goes before the raw bytes, the layout
        // ReadBitStreamFrameLease reads back.
        Stream.WriteUInt16( (UInt16)stream.ByteLength );
        Stream.WriteFixed( stream._data, 0, stream.ByteLength );
    }

    public void WritePlaceholderRPCData()
    {
    }

    public static BitStream WriteRPCHeader( BitStream stream, HNetworkViewID viewId, byte RPCID, int length )
    {
        // Save position data
        int currentIndex = stream._bitIndex;
        int count = stream._bitCount;
        // Write header in from position 0
        stream._bitIndex = 0;

        // The first 64 bits are checked for the placeholder value; if the stream is shorter or
        // holds anything else, its bytes are copied 8 bytes further into a new stream to make
        // room, the saved index and count move on by 64 bits, and the caller gets that new stream
        // back.
        if( count < 64 || stream.ReadInt32() != PLACEHOLDER_HEADER )
        {
            // Expand and shift if we don not have enough remaining bits
            BitStream expanded = new BitStream( stream.ByteLength + 8, false );
            expanded.RefCount = 1;
            Buffer.BlockCopy( stream._data, 0, expanded._data, 8, stream.ByteLength );
            stream = expanded;

            // Position in middle of buffer now
            count += 64;
            currentIndex += 64;
        }
        else
        {
            // Dont send Placeholder header to clients
            length -= 8;
        }

        // Fill in header
        stream.Reset();
        stream.WriteByte( 0x22 ); // 0b0 0 010 010 Server, BufferedRCP, CRC
        viewId.WriteToStream( stream );
        stream.WriteByte( RPCID );
        // The length written is the one passed in, reduced by 8 when a placeholder was
        // overwritten.
        stream.WriteInt32( length );

        // Restore position date
        stream._bitIndex = currentIndex;
        stream._bitCount = count;
        stream.RefCount = 1;

        return stream;
    }
}
