/*
 * Destroys its game object locally DestroyDelay seconds after Start, with no network call.
 */
using System.Collections;
using UnityEngine;
using uLink;

public class DestroyInTimeClient : HurtMonoBehavior
{
    public float DestroyDelay = 30f;
    public void Start()
    {
        StartCoroutine(DelayDestroy());
    }
    private IEnumerator DelayDestroy()
    {
        yield return new WaitForSeconds(DestroyDelay);
        Object.Destroy(gameObject);
    }
}
