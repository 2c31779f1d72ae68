/*
 * An SDK-tagged behaviour that adds no logic to HurtMonoBehavior.
 */
using Hurtworld;
using UnityEngine;

[SDKScript]
public class GroundMarker : HurtMonoBehavior {
	
}
