/*
 * Serializable pairing of a hitbox value with an item slot number.
 */
using System;
using UnityEngine;

[Serializable]
[SDKScript]
public class HitboxToItemSlotMapping
{
	public int SlotNumber;

	public EHitboxItem Hitbox;
}
