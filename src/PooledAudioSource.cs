/*
 * Once DestroyAfterTime is set and Time.time passes TimeToDestroy, hides this object and returns
 * it to GameObjectPool. The flag is then cleared, so the return happens once per setting.
 */
using UnityEngine;

public class PooledAudioSource : HurtMonoBehavior
{
    public bool DestroyAfterTime;
    public float TimeToDestroy;

    public void Update()
    {
        if (this.DestroyAfterTime)
        {
            if (Time.time > this.TimeToDestroy)
            {
                base.gameObject.SetActive(false);
                Singleton<GameObjectPool>.Instance.ReturnObject(base.gameObject);
                this.DestroyAfterTime = false;
            }
        }
    }
}
