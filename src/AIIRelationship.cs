/*
 * Relationship contract exposing a tag, last known position and sentiment, updated per tick or
 * through HearAbout.
 */
using UnityEngine;

public interface AIIRelationship
{
	ERelationshipTag RelationshipType { get; }

	Vector3 LastKnownPosition { get; }

	float CurrentSentiment { get; }

	void Tick(float delta, bool isPerceived, float sentimentDelta);

	void HearAbout(float delta);
}
