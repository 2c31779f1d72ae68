/// <summary>
/// Carries the spawn context, a SourceData value and a 16-bit Seed, that ItemObject.AddMutator uses
/// when it applies a mutator stack. For this block it passes SourceData and a HurtRandom built from
/// Seed. Any other block gets the default data and the global random source instead. The full
/// network pair sends level, rarity and seed but not position. Equality and GetCustomHash do
/// include position.
/// </summary>
public class ItemGeneratorConfigurationBlockSpawnSource:ItemGeneratorConfigurationBlock
{

	[SFull]
	public SpawnEventSourceData SourceData;

	[SFull]
	public ushort Seed;

	public ItemGeneratorConfigurationBlockSpawnSource():base()
	{
	}

	public override ItemGeneratorConfigurationBlock Clone()
	{
		ItemGeneratorConfigurationBlockSpawnSource metaData=new ItemGeneratorConfigurationBlockSpawnSource();
		metaData.SourceData=SourceData;
		metaData.Seed=Seed;
		return metaData;
	}


	public override void CopyTo(ItemGeneratorConfigurationBlock target)
	{
		var metaData=target as ItemGeneratorConfigurationBlockSpawnSource;
		if(metaData==null)
		{
			UnityEngine.Debug.LogError("Mismatching type in overriden copy method ItemGeneratorConfigurationBlockSpawnSource");
			return;
		}
		metaData.SourceData=SourceData;
		metaData.Seed=Seed;
	}


	#region Network
	public void WriteFrequent(uLink.BitStream stream)
	{
		
	}

	public void ReadFrequent(uLink.BitStream stream)
	{
		
	}

	public override void WriteFull(uLink.BitStream stream)
	{
		// The field order here must match ReadFull exactly. Rarity is narrowed to one byte, so its
		// value must fit in 0–255.
		stream.WriteUInt16(SourceData.Level);
		stream.WriteByte((byte)SourceData.Rarity);
		stream.WriteUInt16(Seed);

		
	}

	/// <summary>
	/// This reads the three fields back in the same order WriteFull wrote them. SourceData.Position
	/// is left untouched here.
	/// </summary>
	public override void ReadFull(uLink.BitStream stream)
	{
		
		SourceData.Level=stream.ReadUInt16();
		SourceData.Rarity=(ERarity)stream.ReadByte();
		Seed=stream.ReadUInt16();
	}
	#endregion


	public override string ToString()
	{
		return "Seed: "+Seed+" Level: "+SourceData.Level+" Rarity: "+SourceData.Rarity;
	}

	public override int GetCustomHash()
	{
		// Builds a text key from seed, level, position and rarity and then hashes it. For example,
		// seed 7 and level 3 give a key starting "7-3-".
		return string.Format("{0}-{1}-{2}-{3}",Seed,SourceData.Level,SourceData.Position,SourceData.Rarity).GetHashCode();
	}

  public override int GetHashCode()
  {
		int hash = SourceData.GetHashCode();
		// Multiplication binds tighter than XOR, so this computes (hash * 397) ^ Seed and lets the
		// product wrap on overflow.
		hash = hash * 397 ^ Seed.GetHashCode();
		
    return hash;
  }

  /// <summary>
  /// Two blocks match only if they are the same type and agree on level, position, rarity and seed.
  /// </summary>
  public override bool Equals(object obj)
  {
		var other = obj as ItemGeneratorConfigurationBlockSpawnSource;
		if (other==null)
			return false;
    if (other.SourceData.Level !=  SourceData.Level)
      return false;
    if (other.SourceData.Position !=  SourceData.Position)
      return false;
    if (other.SourceData.Rarity !=  SourceData.Rarity)
      return false;
    if (other.Seed !=  Seed)
      return false;
    return true;
  }

}
