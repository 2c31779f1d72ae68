/*
 * Once in Start, points this object's Canvas at the camera held by the WorldCamera singleton. If
 * either the Canvas or the singleton is missing, it logs an error and stops.
 */
using UnityEngine;

[SDKScript]
public class HurtCanvasHelper : RefTrackedBehavior<HurtCanvasHelper>
{
    public HurtCanvasHelper()
    {
    }
    
    private void Start()
    {
        Canvas canvas = GetComponent<Canvas>();
        if (canvas == null)
        {
            Debug.LogError("Canvas was null on " + name, this);
            return;
        }
        
        WorldCamera worldCamera = Singleton<WorldCamera>.Instance;
        if (worldCamera == null)
        {
            Debug.LogError("Couldn't find WorldCamera on " + name, this);
            return;
        }

        canvas.worldCamera = worldCamera.Camera;
    }
}
