/*
 * Declares an empty behaviour that adds no members of its own.
 */
using UnityEngine;
using uLink;

public class PlayerServerRPCRouter : HurtMonoBehavior {
}
