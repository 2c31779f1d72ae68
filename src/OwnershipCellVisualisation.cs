/*
 * Marker for an ownership cell. SetCell moves it to the cell's minimum corner and sets a target
 * height, and Update eases its height toward that target.
 */
using UnityEngine;

public class OwnershipCellVisualisation : HurtMonoBehavior
{
	private float yTarget;
	private Vector3 currentPosition;

	public void Awake()
	{
	}

	public void Update()
	{
		if ( !Mathf.Approximately( yTarget, currentPosition.y ) )
		{
			// Moves 5 × deltaTime of the remaining gap each frame, which is 10% at 0.02 seconds
			// per frame.
			currentPosition.y = Mathf.Lerp( currentPosition.y, yTarget, 5.0f * Time.deltaTime );
			transform.position = currentPosition;
		}
	}

	public void SetCell( int cell, float height )
	{
		Vector2 pos = ConstructionUtilities.GetOwnershipCellMin( cell );
		currentPosition = pos.x0z( currentPosition.y );
		transform.position = currentPosition;
		yTarget = height;
		gameObject.SetActive( true );
	}

	public void Disable()
	{
		gameObject.SetActive( false );
	}
}
