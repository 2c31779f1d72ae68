/*
 * Base for pieces of a slot's UI. It finds the nearest BaseSlot on this object or its parents,
 * subscribes OnInvalidated to that slot's Invalidated event in Start, calls Initialise, and then
 * runs OnInvalidated once so the current state is drawn.
 */
using UnityEngine;

[SDKScript]
public abstract class ItemSlotComponent : SlowUpdater
{
    BaseSlot __slot;
    protected BaseSlot Slot
    {
        get
        {
            if (__slot == null)
            {
                // Cached once a slot is found; GetComponentInParent also checks this object
                // itself.
                __slot = transform.GetComponentInParent<BaseSlot>();
            }

            return __slot;
        }
    }

    public override void Start()
    {
        base.Start();
        Slot.Invalidated += OnInvalidated;
        // Runs before the first OnInvalidated, so fields set here (like the image in
        // ItemSlotBackground) are ready when it draws.
        Initialise();
        this.OnInvalidated();
    }

    protected abstract void OnInvalidated();

    protected virtual void Initialise() { }

    public override float GetThinksPerSecond()
    {
        return 0.1f;
    }
}
