/*
 * Receives the new GameObject and equip event data when a construction is deployed.
 */
using UnityEngine;

[SDKScript]
public interface IConstructionDeployedCallback
{
	void Deployed( GameObject newObject, EquipEventData eventData );
}
