/*
 * AI sensor with a range and rotation that tests whether a position and magnitude can be
 * perceived.
 */
using System;
using UnityEngine;

public interface ISensor
{
	float Range { get; }

	void SetRotation(Quaternion rotation);

	bool CanPerceive(Vector3 position, float magnitude);

	void ResetInternal();
}
