/*
 * Starts a coroutine that, every five seconds, gives each RectTransform beneath this object,
 * itself included, its own local position again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ForcePixelPerfect : HurtMonoBehavior
{
    private Dictionary<RectTransform, Vector3> _childTransforms;

    public ForcePixelPerfect()
    {
    }

    private void Start()
    {
        StartCoroutine(EnsurePixelPerfect());
    }

    public IEnumerator EnsurePixelPerfect()
    {
        while (true)
        {
            // This is re-queried on every pass so that children added since the last pass are
            // included.
            RectTransform[] childGraphics = GetComponentsInChildren<RectTransform>();
            for (int i = 0; i < childGraphics.Length; i++)
            {
                // An exception from one transform is swallowed so that the rest of the pass still
                // runs.
                try
                {
                    Vector3 v = childGraphics[i].localPosition;
                    childGraphics[i].localPosition = v;
                }
                catch (Exception)
                {
                }
            }

            // The loop ends only when the coroutine stops, for example when the GameObject is
            // deactivated. Start does not restart it.
            yield return new WaitForSeconds(5f);
        }
    }

    private void Update()
    {
    }
}
