using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ChangelogFetcher : Singleton<ChangelogFetcher>
{
    private void Start()
    {
        StartCoroutine(FetchUpdates());
    }

    /// <summary>
    /// Opening the window before the request finishes shows no entries until it is opened again.
    /// </summary>
    public IEnumerator FetchUpdates()
    {
        ChangeLogWindow clw = WindowManager.GetWindow<ChangeLogWindow>(false);
        clw.LoadingSprite.SetActive(true);
        MasterServerInterface.ReqGetChangelog req = new MasterServerInterface.ReqGetChangelog();
        // On failure the window keeps its previous data, or none.
        yield return StartCoroutine(MasterServerInterface.GetChangelog(req));

        if (req.Success)
        {
            clw.SetData(req.ChangeLog);
        }
    }
}
