/*
 * Holds inspector references for repair, item and blueprint feedback texts, a progress slider and
 * three slot proxies. Its SetTarget, Clear and Invalidated bodies are empty.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[SDKScript(NoMethods=false)]
public class CrafterWindowRepair : MonoBehaviour, IMachineUIComponent<Crafter>
{
	public Text RepairFeedback;
	public Text ItemFeedback;
	public Text BlueprintFeedback;
	public Slider Progress;
	public ProxySlotProxy ProxyRepairSlot;
	public DisplaySlotProxy BlueprintSlot;
	public CollectionSlotProxy CollectionSlot;
	private Crafter _crafter;

	public void SetTarget(Crafter target)
	{
	}

	public void Clear()
	{
	}

	public void Invalidated()
	{
	}
}
