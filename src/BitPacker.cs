/// <summary>
/// Packs up to eight booleans into one byte for a uLink BitStream and reads them back in the same
/// order. Bit n uses mask 1 &lt;&lt; (n % 8), so a ninth bit wraps onto bit 0. WriteBit only sets
/// bits and never clears them, so Reset must come first when the packer is reused.
/// </summary>
public class BitPacker
{
    private byte _data;
    private int _currentBit;

    public BitPacker()
    {
    }

    public void Reset()
    {
        _currentBit = 0;
        _data = 0;
    }

    public void ReadFromStream(uLink.BitStream stream)
    {
        Reset();
        _data = stream.ReadByte();
    }

    public bool ReadBit()
    {
        bool value = ((_data & (1 << (_currentBit % 8))) != 0);
        _currentBit += 1;
        return value;
    }

    public void WriteBit(bool value)
    {
        if (value)
            _data |= (byte)((1 << (_currentBit % 8)));

        _currentBit += 1;
    }

    public void WriteToStream(uLink.BitStream stream)
    {
        stream.WriteByte(_data);
    }
}
