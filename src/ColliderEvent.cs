/*
 * Concrete UnityEvent type whose listeners receive a Collider.
 */
using UnityEngine;
using UnityEngine.Events;

public class ColliderEvent : UnityEvent<Collider> {}
