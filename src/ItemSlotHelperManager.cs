/*
 * An SDK-marked singleton component that declares no members of its own.
 */
using UnityEngine;
using System.Linq;

[SDKScript]
public class ItemSlotHelperManager : Singleton<ItemSlotHelperManager>
    {
    }
