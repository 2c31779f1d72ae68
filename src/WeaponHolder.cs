/*
 * Declares an empty HurtMonoBehavior component with no members of its own.
 */
using UnityEngine;

public class WeaponHolder : HurtMonoBehavior
{
}
