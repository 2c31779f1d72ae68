/*
 * Keeps this object at the world camera's position plus Offset every frame. It can follow only X
 * and Z and keep its own height.
 */
using UnityEngine;

public class FollowPlayer : HurtMonoBehavior
{
    GameObject _target;
    public Vector3 Offset;
    public bool XZOnly = false;

    public FollowPlayer()
    {

    }

    // Use this for initialization
    void Start()
    {
        // With no camera manager no target is set, so Update does nothing.
        if (!CameraManager.HasInstance())
        {
            return;
        }

        _target = WorldCamera.Instance.gameObject;
    }

    // Update is called once per frame
    void Update()
    {
        if (_target == null)
        {
            return;
        }

        if (XZOnly)
        {
            transform.position = new Vector3(_target.transform.position.x, transform.position.y, _target.transform.position.z) + Offset;
            return;
        }
        transform.position = _target.transform.position + Offset;
    }


}
