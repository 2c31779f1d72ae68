/*
 * Internal AI intention set up with a perceivable food object to eat.
 */
using UnityEngine;

internal interface IIntentionEat : IAIIntention
{
	void SetData(IPerceivableObject foodItemToEat);
}
