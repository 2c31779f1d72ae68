/*
 * Holds a player's base mesh, hair and beard indices, with value equality over those three fields.
 * It writes them to a uLink BitStream as 16-bit integers and persists them through
 * ConfigurationManager. -1 is both the default and the lowest value allowed for hair and beard.
 */
using System;
using UnityEngine;
using System.Linq;
using uLink;

[Serializable]
[SDKScript()]
public class PlayerMeshSetup
{
	public int BaseMeshIndex = 0;
	public int BeardIndex = -1;
	public int HairIndex = -1;

	protected bool Equals(PlayerMeshSetup other)
	{
		// GetHashCode combines the same three fields, so setups that compare equal also hash
		// equally.
		return BaseMeshIndex == other.BaseMeshIndex && BeardIndex == other.BeardIndex && HairIndex == other.HairIndex;
	}

	public override int GetHashCode()
	{
		unchecked
		{
			int hashCode = BaseMeshIndex;
			// Worked example for 0, -1, -1: after hair the value is (0*397)^-1 = -1, then
			// (-1*397)^-1 = 396.
			hashCode = (hashCode * 397) ^ BeardIndex;
			hashCode = (hashCode * 397) ^ HairIndex;
			return hashCode;
		}
	}

	public override bool Equals(object obj)
	{
		if (ReferenceEquals(null, obj))
		{
			return false;
		}
		if (ReferenceEquals(this, obj))
		{
			return true;
		}
		// Because the exact runtime type must match, an instance of a subclass never equals a base
		// instance.
		if (obj.GetType() != GetType())
		{
			return false;
		}
		return Equals((PlayerMeshSetup)obj);
	}

	public void WriteToStream(BitStream stream)
	{
		// The order is base, hair, beard, and ReadFromStream must read in that same order. The
		// short cast truncates any value outside the 16-bit range.
		stream.WriteInt16((short)BaseMeshIndex);
		stream.WriteInt16((short)HairIndex);
		stream.WriteInt16((short)BeardIndex);
	}

	public void ReadFromStream(BitStream stream)
	{
		BaseMeshIndex = stream.ReadInt16();
		HairIndex = stream.ReadInt16();
		BeardIndex = stream.ReadInt16();
	}

	public void WriteToPlayerPrefs()
	{
		ConfigurationManager.SetInt("CustomisationBaseMesh", BaseMeshIndex);
		ConfigurationManager.SetInt("CustomisationHairStyle", HairIndex);
		ConfigurationManager.SetInt("CustomisationFacialOption", BeardIndex);
	}

	public void ReadFromPlayerPrefs()
	{
		try
		{
			PlayerCustomisationOptions options = RuntimeAssetManager.Instance.RefList.PlayerCustomisationConfig;
			int baseMeshIndex = ConfigurationManager.GetInt("CustomisationBaseMesh", 0);
			// With zero configs the upper bound is max(0, -1) = 0. Configs[0] then throws, and the
			// catch below handles it.
			baseMeshIndex = Mathf.Clamp(baseMeshIndex, 0, Mathf.Max(0, options.Configs.Length - 1));

			PlayerCustomisationConfig curConfig = options.Configs[baseMeshIndex];

			int hairIndex = ConfigurationManager.GetInt("CustomisationHairStyle", -1);
			// Clamped against the chosen base config. For example, a stored 5 with three hair
			// options becomes 2.
			hairIndex = Mathf.Clamp(hairIndex, -1, curConfig.HairOptions.Length - 1);

			int beardIndex = ConfigurationManager.GetInt("CustomisationFacialOption", -1);
			beardIndex = Mathf.Clamp(beardIndex, -1, curConfig.FacialOptions.Length - 1);

			// Fields are assigned only after every read and clamp succeeds, so a failure leaves
			// the previous values in place.
			BaseMeshIndex = baseMeshIndex;
			HairIndex = hairIndex;
			BeardIndex = beardIndex;
		}
		catch (Exception e)
		{
			Debug.LogError("failed reading customisation options from PlayerPrefs\n" + e);
		}
	}
}
