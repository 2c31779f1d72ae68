/*
 * Starts partial navmesh rebuilds over given bounds and logs their progress. UpdateNavmesh
 * launches an update on each active NavMeshSurface but keeps only the last operation. The Start
 * coroutine waits on that operation, reports its progress and clears it once done.
 */
using UnityEngine;
using UnityEngine.AI;
using System.Collections;
using System.Collections.Generic;

public class NavmeshManager : Singleton<NavmeshManager>
{
    private AsyncOperation _operation;

    private IEnumerator Start()
    {
        while (true)
        {
            // Yielding a null operation just waits a frame, so the loop keeps polling.
            yield return this._operation;
            if (this._operation != null && this._operation.isDone)
            {
                Debug.Log("Done");
                this._operation = null;
            }
            if (this._operation != null)
            {
                Debug.Log("Operation progress: " + this._operation.progress);
            }
        }
    }

    public void UpdateNavmesh(Bounds bounds)
    {
        List<NavMeshSurface> surfaces = NavMeshSurface.activeSurfaces;

        for (int i = 0; i < surfaces.Count; i++)
        {
            NavMeshSurface surface = surfaces[i];
            this._operation = surface.UpdateNavMeshPartial(bounds);
            this._operation.allowSceneActivation = true;
        }

        DebugHelper.DrawCube(bounds.center, bounds.extents, Quaternion.identity, Color.red, 10f);
    }
}
