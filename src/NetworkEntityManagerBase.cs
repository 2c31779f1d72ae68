using UnityEngine;
using System.Collections.Generic;
using System;

[SDKScript]
public class NetworkEntityManagerBase : RefTrackedBehavior<NetworkEntityManagerBase>
{
    [NonSerialized]
    public int EntityTime;

    [NonSerialized]
    public int SubEventIndex = 0;

    // Server entities do not need to manage target time. They run at exactly 20 times a seconds
    public double EntityTimeFluid;

    /// <summary>
    /// Indicates we are auto running. No need for NetworkUpdate calls
    /// </summary>
    public bool TickLocally;

    public bool IsMine;

    public List<IChildSimulatedEntity> ChildSimulatedEntities = new List<IChildSimulatedEntity>();

    /// <summary>
    /// -1 marks that no tick has been received yet; the sync RPCs look for it to seed the clock
    /// from the first server time.
    /// </summary>
    protected override void NetworkStart()
    {
        EntityTime = -1;
        EntityTimeFluid = 0;
        ChildSimulatedEntities.Clear();

        IsMine = networkView.isMine;

        SubEventIndex = 0;
        EntityTimeFluid = EntityTime;
    }

    // Called to update the entity like it normally would. For specialized things that manage time differently
    public virtual void NetworkUpdate(double amount)
    {
    }

    /// <summary>
    /// A child that finishes or throws is removed and pooled; the index is stepped back so the next
    /// entry is not skipped.
    /// </summary>
    public void SimulateChildren(double amount)
    {
        for (int x = 0; x < ChildSimulatedEntities.Count; x++)
        {
            IChildSimulatedEntity entity = ChildSimulatedEntities[x];
            bool didEntityThrowException = false;
            try
            {
                // Exceptions are caught per child so one failing child does not stop the others or
                // the caller.
                entity.Think((float)amount);
            }catch(Exception e)
            {
                didEntityThrowException = true;
                //This is called from an explosion so we need to stop the explosion from taking down callers
                //In an ideal world, we should have a concept system of entity messages between projectiles and other projectils, at the moment, we don't so we have to do a sneaky catch on the exception here.
                UnityEngine.Debug.LogError(e.Message + " " + e.StackTrace);
            }
            if (entity.IsDone() || didEntityThrowException)
            {
                ChildSimulatedEntities.RemoveAt(x);
                x--;
                entity.DestroyPooled();
            }
        }
    }

    public virtual void Tick()
    {
    }

    public virtual void SkipToTime( int newTime )
    {
        EntityTime = newTime;
    }

    // Offset render positions if needed (for non lerp mechanisms)
    public virtual float GetRenderOffsetTime()
    {
        return 0f;
    }
}
