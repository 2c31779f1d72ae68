using UnityEngine;
using Assets.Scripts.UI.Slots; using Assets.Scripts.Gameplay; using Assets.Scripts.State; using Assets.Scripts.Network; using Assets.Scripts.Realtime.Dependencies; using System.Linq;

/// <summary>
/// Shared singleton with no members of its own.
/// </summary>
[SDKScript]
public class ItemSlotHelperManager : Singleton<ItemSlotHelperManager>
    {
    }
