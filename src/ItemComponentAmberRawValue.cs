/*
 * Carries a single float, Value, for an amber item definition. It defaults to 0.1, but Reset sets
 * it to 0. None of the stream methods write or read anything, so only Clone and CopyTo carry the
 * value between instances.
 */
using uLink;

[ParadoxNotion.Design.Name("Internal/Amber Raw Value")]
public class ItemComponentAmberRawValue : ItemComponentBase
{
    public float Value = 0.1f;

	public ItemComponentAmberRawValue()
	{

	}

	public override ItemComponentBase Clone()
	{
		ItemComponentAmberRawValue target = new ItemComponentAmberRawValue();
		target.Value = Value;
        
		return target;
	}

	public void CopyTo(ItemComponentAmberRawValue target)
	{
		ItemComponentAmberRawValue copyTarget = target as ItemComponentAmberRawValue;
		if(copyTarget == null){
			UnityEngine.Debug.LogError("Mismatching type in overriden copy method ItemComponentAmberRawValue");
			return;
		}
        copyTarget.Value = Value;
	}

	public override void Reset()
	{
        Value = 0;
	}

	public override void WriteFrequent(BitStream stream)
	{
	}
	
	public override void ReadFrequent(BitStream stream)
	{
	}

	public override void WriteFull(BitStream stream)
	{

	}
	
	public override void ReadFull(BitStream stream)
	{

	}
}
