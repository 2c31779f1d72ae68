/*
 * Shows pooled alert panels stacked in one container: item-received notices, translated text
 * notices and tips. Each add call looks up an existing alert by its AlertHash and updates it, or
 * takes a panel from GameObjectPool and adds it to _activeAlerts. Item notices wait in _itemQueue
 * until Update finds the item deserialized. A coroutine started in Start returns timed-out panels
 * to the pool every half second, and Update re-sorts and re-stacks the whole list every frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AlertPanelManager : Singleton<AlertPanelManager>
{
    public RectTransform AlertContainer;
    public GameObject ItemReceivedAlertPanel;
    public GameObject GenericTextPanel;
    public GameObject TipPanel;

    /// <summary>
    /// Alerts on screen. The expiry coroutine, the layout pass and every add or remove call all
    /// share this list, and the sort in DirtyLayout re-orders it each frame.
    /// </summary>
    private readonly List<BaseAlert> _activeAlerts;

    public AlertPanelManager()
    {
        _activeAlerts = new List<BaseAlert>();
    }

    /// <summary>
    /// Items waiting to be shown. A second call for the same item before it is shown replaces the
    /// count rather than adding to it.
    /// </summary>
    private Dictionary<ItemObject, int> _itemQueue = new Dictionary<ItemObject, int>();

    /// <summary>
    /// Reused each frame for the keys to drop after the loop, since a Dictionary can't be changed
    /// while it is being enumerated. Items not yet deserialized stay queued for the next frame.
    /// </summary>
    private List<ItemObject> _pendingItemAlerts = new List<ItemObject>();

    public void Start()
    {
        StartCoroutine(ExpireAlerts());
    }

    public void Update()
    {
        _pendingItemAlerts.Clear();

        foreach (KeyValuePair<ItemObject, int> keyValuePair in _itemQueue)
        {
            ItemObject item = keyValuePair.Key;
            int count = keyValuePair.Value;

            if (item != null && item.IsDeserialized())
            {
                DoItemRecievedAlert(item, count);
                _pendingItemAlerts.Add(keyValuePair.Key);
            }
        }

        for (int i = 0; i < _pendingItemAlerts.Count; i++)
        {
            _itemQueue.Remove(_pendingItemAlerts[i]);
        }

        DirtyLayout();
    }

    private IEnumerator ExpireAlerts()
    {
        while (true)
        {
            try
            {
                for (int i = 0; i < _activeAlerts.Count; i++)
                {
                    BaseAlert alert = _activeAlerts[i];
                    // A negative ExpireTime means no timed expiry. TipAlert always reports -1, so
                    // tips stay until they are removed by key or type.
                    if (alert.ExpireTime >= 0 && alert.ExpireTime < Time.time)
                    {
                        _activeAlerts.Remove(alert);
                        Singleton<GameObjectPool>.Instance.ReturnObject(alert.gameObject);
                    }
                }
            }
            catch (System.Exception)
            {
                // Fail silently
            }

            yield return new WaitForSeconds(0.5f);
        }
    }

    public void RemoveAlert<T>()
        where T : BaseAlert
    {
        // Walks backwards so RemoveAt doesn't shift entries that are still to be visited.
        for (int i = _activeAlerts.Count - 1; i >= 0; i--)
        {
            BaseAlert alert = _activeAlerts[i];
            if (alert is T)
            {
                _activeAlerts.RemoveAt(i);
                Singleton<GameObjectPool>.Instance.ReturnObject(alert.gameObject);
            }
        }
    }

    public void RemoveAlert(string key)
    {
        BaseAlert alert;
        if (TryGetAlert(key, out alert))
        {
            _activeAlerts.Remove(alert);
            Singleton<GameObjectPool>.Instance.ReturnObject(alert.gameObject);
        }
    }

    private bool TryGetAlert(string alertHash, out BaseAlert alert)
    {
        for (int i = 0; i < _activeAlerts.Count; i++)
        {
            if (_activeAlerts[i].AlertHash == alertHash)
            {
                alert = _activeAlerts[i];
                return true;
            }
        }

        alert = null;
        return false;
    }

    public void ItemReceivedAlert(ItemObject item, int count)
    {
        if (item == null)
        {
            return;
        }

        _itemQueue[item] = count;
    }

    public void GenericTextAlert(string key, int priority = 0)
    {
        BaseAlert alert;
        if (TryGetAlert(key, out alert))
        {
            // An existing alert under this key is cast to GenericAlertPanel. Its count rises, its
            // timer restarts at now plus DisplayTime, and its priority is replaced.
            var panel = (GenericAlertPanel)alert;
            panel.AddInstance();
            panel.ExpireTime = Time.time + panel.DisplayTime;
            panel.Priority = priority;
        }
        else
        {
            GameObject newObj = Singleton<GameObjectPool>.Instance.GetPooledObject(this.GenericTextPanel);
            newObj.transform.SetParent(this.AlertContainer);
            GenericAlertPanel alertPanel = newObj.GetComponent<GenericAlertPanel>();
            alertPanel.SetData(key);
            alertPanel.AlertHash = key;
            alertPanel.ReceivedTime = Time.time;
            alertPanel.Priority = priority;
            _activeAlerts.Add(alertPanel);
        }
    }

    /// <summary>
    /// The default priority of 999 sorts tips after default-0 alerts, and the layout places those
    /// at the container's bottom.
    /// </summary>
    public void TipAlert(string key, string content, int priority = 999)
    {
        BaseAlert alert;
        if (!TryGetAlert(key, out alert))
        {
            GameObject newObject = Singleton<GameObjectPool>.Instance.GetPooledObject(this.TipPanel);
            newObject.transform.SetParent(this.AlertContainer);
            TipAlert tipAlert = newObject.GetComponent<TipAlert>();
            tipAlert.SetData(key, content);
            tipAlert.Priority = priority;
            tipAlert.ReceivedTime = Time.time;
            _activeAlerts.Add(tipAlert);
        }
        else
        {
            // A different alert type already holding this key is left as it is, and only a warning
            // is logged.
            TipAlert tipAlert = alert as TipAlert;
            if (tipAlert != null)
            {
                tipAlert.SetData(key, content);
                tipAlert.Priority = priority;
            }
            else
            {
                Debug.LogWarning(string.Format("Attempted to create TipAlert with key {0} but an alert of type {1} already exists with this key!", key, alert.GetType()));
            }
        }
    }

    // Special handling for creating or updating an ItemReceivedAlert
    private void DoItemRecievedAlert(ItemObject item, int count)
    {
        // Keyed by item id, so receipts of one item merge: receiving 2 and later 3 while the first
        // panel is still shown leaves one panel showing 5.
        string alertKey = "ITEM_" + item.GetItemId();
        BaseAlert alert;
        if (TryGetAlert(alertKey, out alert))
        {
            ItemReceivedAlertPanel itemPanel = (ItemReceivedAlertPanel)alert;
            itemPanel.AddItem(count);
            itemPanel.ExpireTime = Time.time + itemPanel.DisplayTime;
        }
        else
        {
            GameObject newObj = Singleton<GameObjectPool>.Instance.GetPooledObject(this.ItemReceivedAlertPanel);
            newObj.transform.SetParent(this.AlertContainer);
            ItemReceivedAlertPanel alertPanel = newObj.GetComponent<ItemReceivedAlertPanel>();
            alertPanel.SetItem(item, count);
            alertPanel.AlertHash = alertKey;
            alertPanel.ReceivedTime = Time.time;
            _activeAlerts.Add(alertPanel);
        }
    }

    private void DirtyLayout()
    {
        float height = 0;

        _activeAlerts.Sort(AlertComparison);

        // The list is sorted ascending, so walking from the end puts the last alert at y 0 and
        // stacks the rest above it with a 2-unit gap. For example, sorted [A height 30, B height
        // 40] gives B at 0 and A at 42.
        for (int i = _activeAlerts.Count - 1; i >= 0; i--)
        {
            BaseAlert alert = _activeAlerts[i];

            // Handle nulls
            if (!alert || !alert.RectTransform)
            {
                _activeAlerts.RemoveAt(i);
                continue;
            }

            // Bottom-edge anchors with a bottom-left pivot make anchoredPosition.y the distance up
            // from the container's bottom. A zero sizeDelta.x makes the panel exactly as wide as
            // the container.
            alert.RectTransform.anchorMin = Vector2.zero;
            alert.RectTransform.anchorMax = new Vector2(1, 0);
            alert.RectTransform.pivot = Vector2.zero;
            alert.RectTransform.anchoredPosition = new Vector3(0, height);

            alert.RectTransform.sizeDelta = new Vector3(0, alert.RectTransform.sizeDelta.y);

            height += alert.RectTransform.sizeDelta.y + 2;
        }
    }

    /// <summary>
    /// Orders by Priority ascending, then by earlier ReceivedTime, then by ordinal AlertHash. Pairs
    /// with a null compare as equal, and DirtyLayout prunes those entries right after the sort.
    /// </summary>
    private int AlertComparison(BaseAlert first, BaseAlert second)
    {
        if (first == null || second == null)
        {
            return 0;
        }

        // Check priorities first
        int result = first.Priority.CompareTo(second.Priority);
        if (result != 0)
        {
            return result;
        }

        // Check to see if one was received earlier than the other
        result = first.ReceivedTime.CompareTo(second.ReceivedTime);
        if (result != 0)
        {
            return result;
        }

        // Compare the two hashes (or something sensible)
        return string.Compare(first.AlertHash, second.AlertHash, System.StringComparison.Ordinal);
    }

    /// <summary>
    /// Inspector context-menu action that logs each alert's type, key and expire time, one per
    /// line.
    /// </summary>
    [ContextMenu("Dump Alerts")]
    public void DumpAlerts()
    {
        string s = "Active Alerts:";
        for (int i = 0; i < _activeAlerts.Count; i++)
        {
            s += string.Format("\n{0} {2} expireTime:{1}", _activeAlerts[i].GetType(), _activeAlerts[i].ExpireTime, _activeAlerts[i].AlertHash);
        }

        Debug.Log(s);
    }
}
