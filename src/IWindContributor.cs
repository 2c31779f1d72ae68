/*
 * Contributes a wind vector for the player.
 */
using UnityEngine;

public interface IWindContributor
{
	Vector3 GetPlayerWind();
}
