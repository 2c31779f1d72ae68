using System;
using NodeCanvas.BehaviourTrees;
using NodeCanvas.Framework;
using UnityEngine;

namespace NodeCanvas.Framework
{
    // Same thing, just for certain agent type
    public abstract class ConditionTask<T> : ConditionTask where T : Component
    {
        /// Should return the type of agent that this task works for.
        public sealed override Type agentType => typeof(T);

        /// Returns the casted agent
        new public T agent => base.agent as T;
    }
}
