/*
 * Declares a contract that returns a float height for a given 2D point.
 */
using UnityEngine;

public interface AIHeightTester
{
	float GetHeightAt(Vector2 point);
}
