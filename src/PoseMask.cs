public class PoseMask : EnumMask<EPoseContext> 
{
	public override bool SatisfiedBy(EPoseContext enumVal)
	{
    	// True when the bit for enumVal is clear in Value; e.g. Value 0b0100 rejects enumVal 2 and
    	// accepts 0.
    	return (~Value) == ((~Value) | 1 << ((byte)enumVal));
	}
}
