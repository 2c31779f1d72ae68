/*
 * Holds per-view muzzle flash offsets and hands them to the render manager's animation inputs when
 * the item is equipped.
 */
using ParadoxNotion.Design;
using UnityEngine;
using uLink;
using BitStream = uLink.BitStream;

[Name("Weapons/Muzzle Flash Position")]
public class ItemComponentMuzzleFlashPosition : ItemComponentBase
{
	/// <summary>
	/// Third- and first-person offsets are separate, and both reset to zero.
	/// </summary>
	public Vector3 ThirdPersonOffset;

	public Vector3 FirstPersonOffset;

	public override ItemComponentBase Clone()
	{
		return new ItemComponentMuzzleFlashPosition
		{
			ThirdPersonOffset = ThirdPersonOffset,
			FirstPersonOffset = FirstPersonOffset
		};
	}

	public void CopyTo(ItemComponentMuzzleFlashPosition target)
	{
		ItemComponentMuzzleFlashPosition copyTarget = target as ItemComponentMuzzleFlashPosition;
		if (copyTarget == null)
		{
			Debug.LogError("Mismatching type in overriden copy method ItemComponentMuzzleFlashPosition");
		}
		else
		{
			copyTarget.ThirdPersonOffset = ThirdPersonOffset;
			copyTarget.FirstPersonOffset = FirstPersonOffset;
		}
	}

	public override void Reset()
	{
		ThirdPersonOffset = default(Vector3);
		FirstPersonOffset = default(Vector3);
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

	public override void InitEquip(EquipSession session)
	{
		// Equipping without a render manager skips setup, so the offsets take effect only where
		// one is present.
		if (session.Handler.RefCache.RenderManager != null)
		{
			session.Handler.RefCache.RenderManager.AnimationInputs.SetupMuzzleFlash(ThirdPersonOffset, FirstPersonOffset);
		}
	}
}
