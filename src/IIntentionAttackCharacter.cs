/*
 * AI intention to attack a character, set up with a perceivable target.
 */
using UnityEngine;

public interface IIntentionAttackCharacter : IAIIntention
{
	void SetData(IPerceivableObject target);
}
