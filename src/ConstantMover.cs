/*
 * Moves its object each frame by Velocity times frame time, without physics.
 */
using UnityEngine;

public class ConstantMover : HurtMonoBehavior {
    public Vector3 Velocity = Vector3.zero;
    public void Update() {
        base.transform.position = (base.transform.position + (this.Velocity * Time.deltaTime));
    }
}
