/*
 * Each physics step pushes this object's Rigidbody, cached in Awake, by Force scaled by the step
 * time, using ForceMode.
 */
using UnityEngine;

using Rigidbody = UnityEngine.Rigidbody;

public class ForceApplier : HurtMonoBehavior
{
    public Vector3 Force;
    public ForceMode ForceMode;

    private Rigidbody _rigidbody;

    public void Awake()
    {
        _rigidbody = GetComponent<Rigidbody>();
    }

    public void FixedUpdate()
    {
        _rigidbody.AddForce( Force * Time.deltaTime, ForceMode );
    }
}
