/*
 * Stores one entry per integer tick in MaxHistory slots indexed by tick modulo MaxHistory, so only
 * the latest MaxHistory ticks up to HeadTime can be reached. GetForSave claims a slot, flags the
 * ticks it passes as new and moves HeadTime forward. GetTime reads a tick back.
 */
using System;
using System.Linq;
using UnityEngine;






public class HistoryBufferTimeContainerSeq<T> : IComparable<HistoryBufferTimeContainerSeq<T>> where T : new()
{
    public int Time;
    public T Data;
    public bool NewRecord;

    public HistoryBufferTimeContainerSeq()
    {
        Data = new T();
    }

    public int CompareTo(HistoryBufferTimeContainerSeq<T> other)
    {
        return Time.CompareTo(other.Time);
    }
}

public class HistoryBufferSeq<T> where T : class, new()
{
    public int HeadTime;
    public HistoryBufferTimeContainerSeq<T>[] Data;
    public int MaxHistory = 200;

    public HistoryBufferSeq(int maxHistory = 200)
    {
        MaxHistory = maxHistory;
        HeadTime = 0;
        Data = new HistoryBufferTimeContainerSeq<T>[MaxHistory + 1];
        for (int i = 0; i < MaxHistory; i++)
        {
            Data[i] = new HistoryBufferTimeContainerSeq<T>();
        }
    }

    public bool HasTime(int time)
    {
        return time >= GetMinTime();
    }

    public int GetMinTime()
    {
        // With MaxHistory 200 and HeadTime 250, the oldest reachable tick is 51; until HeadTime
        // reaches 199 it stays 0.
        return Mathf.Max(0, HeadTime - (MaxHistory-1));
    }

    // Data at that time or null if not available.
    public T GetTime(int time, bool ignoreErrors = false)
    {
        if (time > HeadTime)
            return null;

        if (!HasTime(time))
        {
            if (ignoreErrors)
            {
                // Clamps to the oldest reachable tick instead of throwing.
                time = (HeadTime - MaxHistory + 1);
            }                
            else
            {
                throw new Exception("Time too old, not available: " + time + " head: " + HeadTime);
            }
        }

        var container = Data[time % MaxHistory];
        // A slot that another tick has since reused fails this check and gives null.
        return container.Time != time ? null : container.Data;

    }

    public HistoryBufferTimeContainerSeq<T> GetForSave(int time)
    {
        if (!HasTime(time))
            throw new ArgumentOutOfRangeException("Time too old, not available: " + time + " head: " + HeadTime);

        var container = Data[time % MaxHistory];
        container.Time = time;

        // Flags every tick after the old head up to this one, e.g. head 10 and time 13 flag 11 to
        // 13; saving an older tick flags none.
        for (int i = Math.Max(HeadTime + 1, time - MaxHistory); i <= time; i++)
        {
            Data[i % MaxHistory].NewRecord = true;
        }
        HeadTime = Math.Max(HeadTime, time);
        return container;
    }

    public int GetMinTimeAfterSave(int time)
    {
        // Oldest reachable tick once time is saved; unlike GetMinTime this can be negative.
        return (Math.Max(HeadTime, time) - (MaxHistory-1));
    }

    public void Clear()
    {
        for (int i = 0; i < MaxHistory; i++)
        {
            Data[i].NewRecord = true;
        }
        HeadTime = 0;
    }

}
