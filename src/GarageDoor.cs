/*
 * Base class for a garage door that tilts about its local right axis. SetState stops any running
 * movement, targets 0 or 1 and starts a Move coroutine. Move eases the value, sets the door angle
 * to RotationOpen times that value, and calls FinishMove at the end.
 */
using System.Collections;
using UnityEngine;

public class GarageDoor : HurtMonoBehavior
{
	public bool IsOpen;
	public Transform Door;
	public BoxCollider DoorCollider;
	public float RotationOpen;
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
		this.Door.localRotation = Quaternion.identity;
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
			// For example, RotationOpen 90 with the value at 0.25 tilts the door by 22.5 degrees.
			this.Door.localRotation = Quaternion.AngleAxis(this.RotationOpen * this._rotation, Vector3.right);
			if (this._rotation > this.DisableLimits.x)
			{
				this.DoorCollider.enabled = false;
			}
			// The movement ends within 0.01 of the target rather than on an exact match.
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
