/*
 * Wraps a BKSystem.IO.BitStream to read or write 32-bit integers, floats and strings in sequence.
 * The byte-array constructor opens existing data for reading from the start. The parameterless one
 * starts an empty stream for writing, and GetBytes returns what was written. Values must be read
 * back in the same order and types they were written, because nothing in the stream marks them.
 */
using System;
using System.IO;
using UnityEngine;
using System.Security.Cryptography;

#pragma warning disable 1591

namespace Hurtworld
{
    [SDKScript(true)]
    public class HurtBitStream
    {
        internal BKSystem.IO.BitStream _internalStream;

        public HurtBitStream(byte[] readData)
        {
            this._internalStream = new BKSystem.IO.BitStream(new System.IO.MemoryStream(readData));
            this._internalStream.Position = 0;
        }

        public HurtBitStream()
        {
            this._internalStream = new BKSystem.IO.BitStream();
        }

        public void WriteInt32(int value)
        {
            this._internalStream.Write(value);
        }

        public void WriteSingle(float value)
        {
            this._internalStream.Write(value);
        }

        /// <summary>
        /// A string is written as a 16-bit character count followed by two bytes per char, so "ab"
        /// writes 2 and then 4 bytes.
        /// </summary>
        public void WriteString(string value)
        {
            this._internalStream.Write((short)value.Length);
            byte[] bytes = new byte[value.Length * sizeof (char)];
            System.Buffer.BlockCopy(value.ToCharArray(), 0, bytes, 0, bytes.Length);
            this._internalStream.Write(bytes);
        }

        public int ReadInt32()
        {
            int i;
            this._internalStream.Read(out i);
            return i;
        }

        public float ReadSingle()
        {
            float i;
            this._internalStream.Read(out i);
            return i;
        }

        /// <summary>
        /// Mirrors WriteString: the count gives length*2 bytes, which are copied back into chars.
        /// </summary>
        public string ReadString()
        {
            short length;
            this._internalStream.Read(out length);
            byte[] bytes = new byte[length*sizeof (char)];
            this._internalStream.Read(bytes);
            char[] chars = new char[bytes.Length/sizeof (char)];
            System.Buffer.BlockCopy(bytes, 0, chars, 0, bytes.Length);
            return new string(chars);
        }

        public byte[] GetBytes()
        {
            return this._internalStream.ToByteArray();
        }
    }
}
