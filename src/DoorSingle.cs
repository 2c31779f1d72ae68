/*
 * Base class for a single swinging door. SetState stops any running swing, sets a target of 0 or
 * 1, starts the Move coroutine and then calls the OnStateSet hook. Move eases a normalized value
 * toward the target and lerps the door between its closed and open rotations. When the swing ends,
 * Move calls FinishMove. Subclasses use the two hooks for networking and for the collider's final
 * state.
 */
using System.Collections;
using UnityEngine;

[SDKScript]
public class DoorSingle : RefTrackedBehavior<DoorSingle>
{
	public bool Collide;
	public bool IsOpen;
	[HideInInspector()]
	public DoorObjectConfiguration DoorObject;
	public BoxCollider DoorCollider;
	private float _targetNormalizedRotation;
	private float _normalizedRotation;
	private Coroutine _currentMovement;
	public Vector2 DisableLimits;
	public float LastCloseStart;
	public float RotationSpeed = 50f;
	public float ColliderReductionCoefficient = 0.75f;

	protected override void OnNetInstantiate()
	{
		base.OnNetInstantiate();
		this._targetNormalizedRotation = 0f;
		this._normalizedRotation = 0f;
		this.DoorCollider.enabled = true;
		this.DoorObject.Transform.localRotation = this.DoorObject.ClosedRotation;
		this.IsOpen = false;
	}

	private IEnumerator Move(bool open)
	{
		// On the server, a door that is already open has its collider turned off before it moves.
		if (uLink.Network.isServer && this.IsOpen)
		{
			this.DoorCollider.enabled = false;
		}
		if (!open)
		{
			this.LastCloseStart = Time.time;
		}
		yield return null;
		for (;;)
		{
			// Each frame's step is RotationSpeed × deltaTime. The default of 50 at 0.02-second
			// frames gives a step of 1, so a full swing ends in one step.
			this._normalizedRotation = Mathf.MoveTowards(this._normalizedRotation, this._targetNormalizedRotation, this.RotationSpeed * Time.deltaTime);
			this.DoorObject.Transform.localRotation = Quaternion.Lerp(this.DoorObject.ClosedRotation, this.DoorObject.OpenRotation, this._normalizedRotation);
			// Past DisableLimits.x the collider goes off. Move never turns it back on; the
			// FinishMove overrides do.
			if (this._normalizedRotation > this.DisableLimits.x)
			{
				this.DoorCollider.enabled = false;
			}
			if (Mathf.Abs(this._normalizedRotation - this._targetNormalizedRotation) < 0.01f)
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
		// StartCoroutine runs Move up to its first yield, so the collider and LastCloseStart steps
		// happen before OnStateSet.
		this._targetNormalizedRotation = ((!open) ? 0 : 1);
		this._currentMovement = base.StartCoroutine(this.Move(open));
		this.OnStateSet(open);
	}

	protected virtual void OnStateSet(bool open)
	{
	}
}
