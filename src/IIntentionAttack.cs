/*
 * AI intention given a perceivable target to attack through SetData.
 */
using UnityEngine;

public interface IIntentionAttack : IAIIntention
{
	void SetData(IPerceivableObject target);
}
