/*
 * Forwards this object's trigger-enter messages to a Collider event, created on first access, that
 * other code can subscribe to.
 */
using UnityEngine;

public class OnTriggerEnterProxy : HurtMonoBehavior
{
	private ColliderEvent _onTriggerEnter;

	public ColliderEvent OnTriggerEnterEvent { get { return _onTriggerEnter ?? (_onTriggerEnter = new ColliderEvent()); } }

	private void OnTriggerEnter( Collider other )
	{
		OnTriggerEnterEvent.Invoke( other );
	}
}
