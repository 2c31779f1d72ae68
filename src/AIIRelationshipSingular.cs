/*
 * Contract reporting validity, whether perceived this tick, last known position and the tracked
 * source object.
 */
using UnityEngine;

public interface AIIRelationshipSingular
{
	bool IsValid();

	bool PerceivedThisTick { get; }

	Vector3 LastKnownPosition { get; }

	ITrackedObject Source { get; }
}
