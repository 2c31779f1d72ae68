/*
 * A concrete, serializable ObjectPicker for IItemMutator.
 */
using ParadoxNotion.Design;
using UnityEngine;

[System.Serializable]
public class IItemMutatorPicker : ObjectPicker<IItemMutator>
{
}
