/*
 * Pins this RectTransform's local Y to 0 when it wakes and each time it is enabled, keeping X and
 * Z as they are.
 */
using UnityEngine;

public class ForcePosition : HurtMonoBehavior
{
    private RectTransform _transform;
    public bool KillOnStart;

    public ForcePosition()
    {
    }

    private void Awake()
    {
        _transform = GetComponent<RectTransform>();
        ForceY(0);
    }

    private void OnEnable()
    {
        ForceY(0);
    }

    /// <summary>
    /// Replaces only Y. Awake must have cached the RectTransform first.
    /// </summary>
    public void ForceY(float y)
    {
        _transform.localPosition = new Vector3(_transform.localPosition.x, y, _transform.localPosition.z);
    }
}
