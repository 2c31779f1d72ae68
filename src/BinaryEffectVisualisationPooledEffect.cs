
/*
 * Pooled visual: Activate takes an instance of PooledObject from GameObjectPool, Think keeps it at
 * this position plus an unrotated world-space Offset, and InstantTearDown hands it back.
 */
using UnityEngine;

public class BinaryEffectVisualisationPooledEffect : BinaryEffectVisualisationBase
{
    public Vector3 Offset;

    public GameObject PooledObject;
    
    protected GameObject ActiveObject;

    protected override void Activate()
    {
        base.Activate();
        ActiveObject = Singleton<GameObjectPool>.Instance.GetPooledObject(PooledObject);
    }
    
    protected override void InstantTearDown()
    {
        Singleton<GameObjectPool>.Instance.ReturnObject(ActiveObject);
        ActiveObject = null;
        IsTearingDown = false;
    }
    
    protected override void Think()
    {
        ActiveObject.transform.position = transform.position + Offset;
    }
}
