/*
 * Base class for a two-leaf door, driven the same way as the single door. SetState starts a Move
 * coroutine that eases a value from 0 to 1. Each leaf is turned about the up axis by its own open
 * angle times that value. LeftSide is optional, while RightSide is always rotated.
 */
using System.Collections;
using UnityEngine;

public class DoubleDoor : HurtMonoBehavior
{
	public bool IsOpen;
	public Transform LeftSide;
	public Transform RightSide;
	public BoxCollider DoorCollider;
	public float LeftSideRotationOpen;
	public float RightSideRotationOpen;
	private float _targetRotation;
	private float _rotation;
	private Coroutine _currentMovement;
	public Vector2 DisableLimits;
	public float RotationSpeed = 50f;

	public virtual void OnNetInstantiate()
	{
		this._targetRotation = 0f;
		this._rotation = 0f;
		this.IsOpen = false;
		// A missing left leaf is skipped through Unity's null check.
		if (this.LeftSide)
		{
			this.LeftSide.localRotation = Quaternion.identity;
		}
		this.RightSide.localRotation = Quaternion.identity;
	}

	private IEnumerator Move(bool open)
	{
		if (uLink.Network.isServer && this.IsOpen)
		{
			this.DoorCollider.enabled = false;
		}
		yield return null;
		for (;;)
		{
			this._rotation = Mathf.MoveTowards(this._rotation, this._targetRotation, this.RotationSpeed * Time.deltaTime);
			if (this.LeftSide)
			{
				// The angle scales with progress, so LeftSideRotationOpen 90 at a value of 0.5
				// gives 45 degrees.
				this.LeftSide.localRotation = Quaternion.AngleAxis(this.LeftSideRotationOpen * this._rotation, Vector3.up);
			}
			this.RightSide.localRotation = Quaternion.AngleAxis(this.RightSideRotationOpen * this._rotation, Vector3.up);
			// Past DisableLimits.x the collider goes off, and the FinishMove overrides decide its
			// final state.
			if (this._rotation > this.DisableLimits.x)
			{
				this.DoorCollider.enabled = false;
			}
			if (Mathf.Abs(this._rotation - this._targetRotation) < 0.01f)
			{
				break;
			}
			yield return null;
		}
		this._currentMovement = null;
		this.FinishMove(open);
		yield break;
	}

	protected virtual void FinishMove(bool open)
	{
	}

	protected void SetState(bool open)
	{
		// Only one swing runs at a time. A new call stops the current one partway and continues
		// from the current value.
		if (this._currentMovement != null)
		{
			base.StopCoroutine(this._currentMovement);
			this._currentMovement = null;
		}
		this._targetRotation = ((!open) ? 0 : 1);
		this._currentMovement = base.StartCoroutine(this.Move(open));
		this.OnStateSet(open);
	}

	protected virtual void OnStateSet(bool open)
	{
	}
}
