/*
 * Destroys its whole GameObject as soon as play starts, so the object is present only outside play
 * mode.
 */
using UnityEngine;

public class DestroyAtRuntime : HurtMonoBehavior
{
    public void Start()
    {
        Destroy(gameObject);
    }
}
