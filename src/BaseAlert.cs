/*
 * Shared state for the alert panels that AlertPanelManager sorts, expires and lays out.
 */
using UnityEngine;
using UnityEngine.Networking;

public abstract class BaseAlert : HurtMonoBehavior
{
    public float DisplayTime = 3f;

    protected BaseAlert()
    {
    }

    public string AlertHash { get; set; }

    public virtual float ExpireTime { get; set; }

    public virtual float ReceivedTime { get; set; }

    public int ItemCount { get; set; }

    public RectTransform RectTransform { get; private set; }

    public int Priority { get; set; }

    /// <summary>
    /// Caches the RectTransform used by the layout pass; subclasses that override Awake must call
    /// this.
    /// </summary>
    protected virtual void Awake()
    {
        RectTransform = GetComponent<RectTransform>();
    }
}
