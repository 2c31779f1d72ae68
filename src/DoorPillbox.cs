/*
 * Slides a door between ClosedPosition and OpenPosition over MoveTime seconds in a coroutine.
 * SetState stops any running move, starts Move and then calls OnStateSet, so subclasses can react
 * as a move begins; FinishMove is called when it ends. IsMoving stays raised for the whole move,
 * while IsOpen and the colliders take their final values only at the end.
 */
using System.Collections;
using System.Collections.Generic;
using Oxide.Core;
using UnityEngine;

public class DoorPillbox : HurtMonoBehavior
{
    [ReplicationProperty(EReplicationType.All, Persistent = true)]
    public bool IsOpen = false;

	public float MoveTime = 1f;
    public List<BoxCollider> DoorColliders;
    public Transform DoorTransform;
    public Vector3 OpenPosition;
    public Vector3 ClosedPosition;

    private Vector3 _targetPosition;
    private Coroutine _currentMovement;
    protected bool IsMoving;

    public void OnNetInstantiate()
    {
        _targetPosition = ClosedPosition;
        DoorTransform.localPosition = ClosedPosition;
        IsOpen = false;
        IsMoving = false;
    }

    private IEnumerator Move(bool open)
    {
        IsMoving = true;
        // On the client, DOP assigns IsOpen before SetState, so this check sees the new state and
        // an opening door drops its colliders at once.
        if (IsOpen)
        {
            SetCollidersEnabled(false);    
        }
            float startTime = Time.time;
        float endTime = startTime + MoveTime;
        yield return null;
        while (true)
        {
            var time = Time.time;
            var normalized = (time - startTime) / (endTime - startTime);
            // Otherwise the colliders go off once 10% of MoveTime has passed, which is 0.1 s for
            // the default 1 s.
            if (normalized > 0.1f)
            {
                SetCollidersEnabled(false);
            }
            if (open)
            {
                //We need to go the other way
                normalized = 1f - normalized;
            }
            // Closing runs normalized from 0 to 1, moving from OpenPosition to ClosedPosition, and
            // opening inverts it. Lerp clamps, so the overshoot on the last frame lands on the end
            // position.
            _targetPosition = Vector3.Lerp(OpenPosition, ClosedPosition, normalized);
            if (DoorTransform)
            {
                DoorTransform.localPosition = _targetPosition;
            }
            if (time > endTime)
            {
                _currentMovement = null;
                FinishMove(open);
                SetCollidersEnabled(!open);
                IsOpen = open;
                IsMoving = false;
                yield break;
            }

            yield return null;
        }
    }

    private void SetCollidersEnabled(bool value)
    {
        for (var i = 0; i < DoorColliders.Count; i++)
        {
            DoorColliders[i].enabled = value;
        }
    }

    protected virtual void FinishMove(bool open)
    {
    }

    protected void SetState(bool open)
    {
        if (_currentMovement != null)
        {
            StopCoroutine(_currentMovement);
            _currentMovement = null;
        }
        _targetPosition = !open ? ClosedPosition : OpenPosition;
        _currentMovement = StartCoroutine(this.Move(open));
        OnStateSet(open);
    }

    protected virtual void OnStateSet(bool open)
    {
        
    }

}
