/*
 * Keeps a fixed ring of 100 time-stamped slots with reusable data, searched by time with a
 * circular binary search from the head index. Saving a newer time advances the head and reuses the
 * oldest slot. FindTime and FindBeforeTime look up entries by time. A single shared compare object
 * is rewritten on every search.
 */
using System;
using UnityEngine;



public class HistoryBufferTimeContainerNonSeq<T> : IComparable<HistoryBufferTimeContainerNonSeq<T>> where T : new()
{
    public double Time;
    public T Data;


    public HistoryBufferTimeContainerNonSeq()
    {
        Data = new T();
        // Time -1 marks a slot never written since construction or Clear; lookups treat negative
        // times as empty.
        Time = -1;
    }

    public int CompareTo(HistoryBufferTimeContainerNonSeq<T> other)
    {
        return Math.Abs(Time - other.Time) < double.Epsilon ? 0 : Time.CompareTo(other.Time);
    }
}

public class HistoryBufferNonSeq<T> where T : IResetable, new()
{
    public const int MAX_HISTORY = 100;

    private int _head;
    public HistoryBufferTimeContainerNonSeq<T>[] Data;
    //not thread safe

    public HistoryBufferTimeContainerNonSeq<T> _compareObject;

    public HistoryBufferNonSeq()
    {
        _head = 0;
        Data = new HistoryBufferTimeContainerNonSeq<T>[MAX_HISTORY];
        for (int i = 0; i < Data.Length; i++)
        {
            Data[i] = new HistoryBufferTimeContainerNonSeq<T>();
        }
        _compareObject = new HistoryBufferTimeContainerNonSeq<T>();
    }

    public void Clear()
    {
        _head = 0;
        for (int i = 0; i < Data.Length; i++)
        {
            var c = Data[i];
            c.Time = -1;
            c.Data.Reset();
        }

        _compareObject.Time = 0;
        _compareObject.Data.Reset();
    }

    public bool FindTime(double time, out HistoryBufferTimeContainerNonSeq<T> upper, out HistoryBufferTimeContainerNonSeq<T> lower)
    {
        _compareObject.Time = time;
        int u, l;
        var res =Data.BinarySearchCircular(_compareObject, _head, out l, out u);

        // Bounds that land on never-written slots come back as null.
        lower = l != -1 && Data[l].Time >= 0 ? Data[l] : null;
        upper = u != -1 && Data[u].Time >= 0 ? Data[u] : null;

        return res;
    }

    public T GetForSave(double time)
    {
        //binary search to find the right one, if not found sequentially add it
        var container = GetContainerForSave(time);
        return container == null ? default(T) : container.Data;
    }

    public HistoryBufferTimeContainerNonSeq<T> GetContainerForSave(double time)
    {
        _compareObject.Time = time;
        int un;
        int ln;

        // Searches only when the head is not older than the requested time, reusing the slot the
        // search reports.
        if (Data[_head].Time >= time && Data.BinarySearchCircular(_compareObject, _head, out un, out ln))
        {
            return Data[un];

        }

        if (Math.Abs(Data[_head].Time - time) < double.Epsilon)
        {
            return Data[_head];

        }

        // A newer time claims the next slot: from head 99 the head wraps to 0, and that slot keeps
        // its old Data but gets the new time.
        if (Data[_head].Time < time)
        {
            _head = (_head + 1) % MAX_HISTORY;
            var container = Data[_head];
            container.Time = time;
            return container;
        }

        // An older time with no match gives null, so GetForSave then returns default(T).
        return null;

    }

    public double Head()
    {
        return Data[_head].Time;
    }

    public T HeadData()
    {
        return Data[_head].Data;
    }

    public HistoryBufferTimeContainerNonSeq<T> FindBeforeTime(double time)
    {
        // Searches half a unit earlier, e.g. a request for 10 searches for 9.5.
        _compareObject.Time = time - 0.5;
        int un;
        int ln;
        Data.BinarySearchCircular(_compareObject, _head, out un, out ln);
        return un != -1 ? Data[un] : null;

    }

    public int HeadIndex()
    {
        return _head;
    }

}
