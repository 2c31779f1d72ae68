/*
 * Spreads SlowUpdate calls for registered ISlowUpdatable objects across frames under a per-frame
 * cost budget, and fires queued late-update callbacks once per LateUpdate. Update steps a
 * three-state cycle. State 0 applies queued removals, state 1 adds queued registrations and
 * restarts the dictionary enumerator, and state 2 advances that enumerator each frame until a pass
 * ends, then returns to 0. Registration calls only queue work, so the dictionary changes in states
 * 0 and 1 or in Clear, which replaces the enumerator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using uLink;
using UnityEngine;
using Hurtworld;

#pragma warning disable 1591

namespace Hurtworld
{
    /// <summary>
    /// An item is due once LastUpdate plus TargetRate, both in network-time seconds, is earlier
    /// than the current time.
    /// </summary>
    public class LoadBalancerItem
    {
        public ISlowUpdatable Item;
        public double LastUpdate;
        public double TargetRate;
    }

    public class LoadBalancerPerformanceFrame
    {
        public float TotalCost;
        public int Calls;

        public override string ToString()
        {
            return string.Format("Cost: {0}\tCalls: {1}", TotalCost, Calls);
        }
    }

    public class LoadBalancer : Singleton<LoadBalancer>
    {
        private readonly Dictionary<ISlowUpdatable, LoadBalancerItem> _currentList;
        private readonly List<ISlowUpdatable> _unRegisterList;
        private readonly List<ISlowUpdatable> _registerList;
        /// <summary>
        /// RunFrame advances this across frames. It is replaced after each registration step and on
        /// Clear, because changing the dictionary invalidates it.
        /// </summary>
        private Dictionary<ISlowUpdatable, LoadBalancerItem>.Enumerator _enumerator;

        [SerializeField]
        private int _nextState;
        public double CycleRate;
        private double _startTime;

        public float FrameBudget = 100f;

        private HashSet<ILateUpdateCallback> _lateInvalidateList = new HashSet<ILateUpdateCallback>();
        private HashSet<ILateUpdateCallback> _lateInvalidateListBackBuffer = new HashSet<ILateUpdateCallback>();

        private Dictionary<string, LoadBalancerPerformanceFrame> _perfCache;
        private Dictionary<string, LoadBalancerPerformanceFrame> _lastPerfCache;
        public bool MonitorPerformance;

        public LoadBalancer()
        {
            _currentList = new Dictionary<ISlowUpdatable, LoadBalancerItem>();
            _enumerator = _currentList.GetEnumerator();
            _unRegisterList = new List<ISlowUpdatable>();
            _registerList = new List<ISlowUpdatable>();
            _perfCache = new Dictionary<string, LoadBalancerPerformanceFrame>();
            _lastPerfCache = new Dictionary<string, LoadBalancerPerformanceFrame>();
            // Starting in state 2 runs a pass over the empty dictionary, which ends at once and
            // moves to state 0.
            _nextState = 2;
        }

        public override void Awake()
        {
            base.Awake();
            //Disable by default
            MonitorPerformance = false;
        }

        public string Dump()
        {
            if (! MonitorPerformance)
            {
                return "You need to enable Monitoring Performance";
            }

            if (_lastPerfCache == null)
            {
                return "Please wait a few seconds!";
            }

            StringBuilder stringBuilder = new StringBuilder("Loadbalancer Info:");
            stringBuilder.AppendLine("Cycle rate: " + CycleRate);
            stringBuilder.AppendLine("Frame budget: " + FrameBudget);
            stringBuilder.AppendLine("FPS: " + Singleton<DumpFPS>.Instance.GetFPS());

            // Lists the last completed pass, costliest first, each entry printed as key and frame
            // text.
            var ordering = _lastPerfCache.OrderByDescending((pair) =>
            {
                return pair.Value.TotalCost;
            });

            foreach (var pair in ordering)
            {
                stringBuilder.AppendLine(pair.ToString());
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Costs are grouped by behaviour type plus GameObject name, so same-named objects of one
        /// type share a bucket.
        /// </summary>
        private string GetTypeKey(LoadBalancerItem lbi)
        {
            return String.Format("{0}-{1}", lbi.Item.GetBehavior().GetType(), lbi.Item.GetBehavior().gameObject.name);;
        }

        private void RunFrame()
        {
            double localTime = uLink.NetworkTime.localTime;
            float frameDuration = 0f;

            FrameBudget = GameManager.Instance.ServerConfig.FrameBudget;

            // Each visited item adds 1 besides its reported cost, so with FrameBudget 100 and
            // nothing due, at most 100 items are visited per frame.
            while (frameDuration < FrameBudget)
            {
                if (_enumerator.MoveNext())
                {
                    LoadBalancerItem lbi = _enumerator.Current.Value;

                    // An item that compares equal to null, as a destroyed Unity object does, is
                    // queued for removal instead of updated.
                    if (!lbi.Item.Equals(null))
                    {
                        if (lbi.Item.GetBehavior().isActiveAndEnabled)
                        {
                            if (lbi.LastUpdate + lbi.TargetRate < localTime)
                            {
                                try
                                {
                                    // SlowUpdate gets the seconds since its last call and returns
                                    // the cost counted against the budget.
                                    float duration = lbi.Item.SlowUpdate((float) (localTime - lbi.LastUpdate));

                                    if (MonitorPerformance)
                                    {
                                        string typeKey = GetTypeKey(lbi);

                                        if (!_perfCache.ContainsKey(typeKey))
                                        {
                                            _perfCache[typeKey] = new LoadBalancerPerformanceFrame();
                                        }

                                        // If this call pushes the frame past budget, only the
                                        // overshoot is recorded: with 90 spent, a cost of 15 and a
                                        // budget of 100, 5 is added.
                                        if (frameDuration + duration > FrameBudget)
                                        {
                                            _perfCache[typeKey].TotalCost += (frameDuration + duration) - FrameBudget;
                                        }
                                        else
                                        {
                                            _perfCache[typeKey].TotalCost += duration;
                                        }

                                        _perfCache[typeKey].Calls++;
                                    }

                                    frameDuration += duration;
                                    lbi.LastUpdate = localTime;
                                }
                                catch (Exception ex)
                                {
                                    // The error is logged against the behaviour and rethrown,
                                    // ending this frame's work, and the item's LastUpdate stays
                                    // unchanged.
                                    Debug.LogError("Exception in SlowUpdate: "
                                                   + ex.Message + "\n" + ex.StackTrace, lbi.Item.GetBehavior());
                                    throw;
                                }
                            }
                        }
                    }
                    else
                    {
                        _unRegisterList.Add(lbi.Item);
                    }

                    frameDuration++;
                }
                else
                {
                    // CycleRate counts full passes per second, so a pass that took 0.5 s gives 2.
                    CycleRate = 1 / (uLink.NetworkTime.localTime - _startTime);

                    if (MonitorPerformance)
                    {
                        _lastPerfCache = _perfCache;
                        _perfCache = new Dictionary<string, LoadBalancerPerformanceFrame>();
                    }
                    _nextState = 0;
                    return;
                }
            }
        }

        public void Update()
        {
            double localTime = uLink.NetworkTime.localTime;

            if (_nextState == 0)
            {
                // Removed records have Item cleared before going back to the pool. Unknown or
                // repeated entries fail TryGetValue and are skipped.
                for (int i = 0; i < _unRegisterList.Count; ++i)
                {
                    LoadBalancerItem lbi;

                    if (_currentList.TryGetValue(_unRegisterList[i], out lbi))
                    {
                        _currentList.Remove(_unRegisterList[i]);
                        lbi.Item = null;
                        Singleton<ClassInstancePool>.Instance.ReleaseInstance(lbi);
                    }
                }

                _unRegisterList.Clear();
                _nextState++;
            }
            else if (_nextState == 1)
            {
                for (int i = 0; i < _registerList.Count; ++i)
                {
                    ISlowUpdatable item = _registerList[i];
                    LoadBalancerItem lbi = Singleton<ClassInstancePool>.Instance.GetNewInstance<LoadBalancerItem>();
                    lbi.Item = item;
                    lbi.LastUpdate = localTime;
                    // The interval is the reciprocal of thinks per second, so 4 gives 0.25 s. A
                    // rate of 0 gives an infinite interval, so the item is never due.
                    lbi.TargetRate = 1f/item.GetThinksPerSecond();
                    _currentList[item] = lbi;
                    
                }
                _registerList.Clear();
                // A fresh enumerator and start time begin the next pass.
                _enumerator = _currentList.GetEnumerator();
                _startTime = uLink.NetworkTime.localTime;
                _nextState++;
            }
            else if (_nextState == 2)
            {
                RunFrame();
            }
        }

        public void LateUpdate()
        {
            if (_lateInvalidateList.Count == 0)
            {
                return;
            }

            // Swapping before firing means callbacks registered during FireLateUpdate land in the
            // empty set for the next LateUpdate, not in the set being enumerated.
            HashSet<ILateUpdateCallback> swap = _lateInvalidateListBackBuffer;
            _lateInvalidateListBackBuffer = _lateInvalidateList;
            _lateInvalidateList = swap;

            var enumeratorPass = _lateInvalidateListBackBuffer.GetEnumerator();
            while (enumeratorPass.MoveNext())
            {
                ILateUpdateCallback curr = enumeratorPass.Current;
                // Each callback must be a HurtMonoBehavior for this cast. Destroyed ones compare
                // equal to null and are skipped.
                if (((HurtMonoBehavior) curr) == null)
                {
                    continue;
                }

                curr.FireLateUpdate();
            }

            _lateInvalidateListBackBuffer.Clear();
        }

        public void RegisterForLateUpdate(ILateUpdateCallback item)
        {
            _lateInvalidateList.Add(item);
        }

        public void RegisterItem(ISlowUpdatable item)
        {
            // Re-registering cancels a pending removal, and items already active or queued are not
            // added twice.
            _unRegisterList.Remove(item);
            if (_currentList.ContainsKey(item) || _registerList.Contains(item))
            {
                return;
            }
            _registerList.Add(item);
        }

        public void DeRegisterItem(ISlowUpdatable item)
        {
            // Removal waits for state 0, so the item can still get SlowUpdate for the rest of the
            // current pass.
            _registerList.Remove(item);
            _unRegisterList.Add(item);
        }

        public void Clear()
        {
            _registerList.Clear();
            _unRegisterList.Clear();
            _currentList.Clear();
            // A pass in progress ends at the next MoveNext on the now empty dictionary.
            _enumerator = _currentList.GetEnumerator();
        }
    }
}
