/*
 * AI flee intention set up with an enemy, a velocity and an int flee distance.
 */
using UnityEngine;

public interface IIntentionFlee : IAIIntention
{
	void SetData(ITrackedObject enemy, Vector3 velocity, int distToFlee);
}
