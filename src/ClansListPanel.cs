/*
 * Rebuilds the list of clan rows from ClanManager's clans on every Invalidate. The rows are sorted
 * by clan points, highest first, and their layout order is set to match.
 */
using System.Collections.Generic;
using UnityEngine;

[SDKScript(NoMethods = false)]
public class ClansListPanel : MonoBehaviour
{
    public Transform ContentContainer;

    public ClanListEntry ClanEntryPrefab;

    private List<ClanListEntry> _instancedEntries = new List<ClanListEntry>();

    /// <summary>
    /// Each call destroys the earlier rows and creates one row per clan, so the list reflects only
    /// the current clans.
    /// </summary>
    public void Invalidate()
    {
        this.ClearInstancedEntries();

        Dictionary<string, Clan>.Enumerator clansEnumerator = ClanManager.Instance.GetClansEnumerator();
        while (clansEnumerator.MoveNext())
        {
            Clan clan = clansEnumerator.Current.Value;
            ClanListEntry instancedEntry = UnityEngine.Object.Instantiate(this.ClanEntryPrefab, this.ContentContainer);
            _instancedEntries.Add(instancedEntry);
            instancedEntry.SetData(clan);
        }

        // Sorting works on the list only. The loop below copies that order into the layout.
        _instancedEntries.Sort(this.Comparison);

        for (int i = 0; i != _instancedEntries.Count; ++i)
        {
            ClanListEntry entry = _instancedEntries[i];
            // For example, clans with 30, 80 and 50 points get sibling indices 0, 1 and 2 in the
            // order 80, 50, 30.
            entry.transform.SetSiblingIndex(i);
        }
    }

    /// <summary>
    /// The parameters are swapped, so higher ClanPoints sort first. Ties on different clans return
    /// 0, so the order of equal-point clans is not stable.
    /// </summary>
    private int Comparison(ClanListEntry y, ClanListEntry x)
    {
        if(x.GetBoundClan() == y.GetBoundClan())
        {
            return 0;
        }

        return x.GetBoundClan().ClanPoints.CompareTo(y.GetBoundClan().ClanPoints);
    }

    private void ClearInstancedEntries()
    {
        foreach(ClanListEntry entry in _instancedEntries)
        {
            UnityEngine.Object.Destroy(entry.gameObject);
        }

        _instancedEntries.Clear();
    }
}
