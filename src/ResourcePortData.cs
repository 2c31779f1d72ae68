/*
 * Serialized settings for one resource port; RequiresConnection starts true, and the item slots
 * run from MinItemSlot to MaxItemSlot.
 */
using System;
using UnityEngine;

[Serializable]
public class ResourcePortData
{
	public EResourceLinkType LinkType;

	public int MinItemSlot;

	public int MaxItemSlot;

	public EntityFluidEffectKey FluidType;

	public bool InputSlot;

	public bool RequiresConnection = true;

	public MonoBehaviour Handler;

	public int PortIndex;

	public long PortCell;

	public byte DirectionKey;
}
