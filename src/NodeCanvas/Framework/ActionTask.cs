using System;
using NodeCanvas.BehaviourTrees;
using NodeCanvas.Framework;
using UnityEngine;
using UnityEngine.Serialization;

namespace NodeCanvas.Framework
{
    // Generic ActionTask for easy inherit
    public abstract class ActionTask<T> : ActionTask where T : Component
    {

        /// Should return the type of agent that this task works for.
        public sealed override Type agentType => typeof(T);

        /// Returns the casted agent
        new public T agent => base.agent as T;
    }
}
