using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// A singleton wrapper for load balancing 'slow' game updates.
/// It reduces the CPU framerate impact of checking each slow update item every frame
/// by spreading the registered items across FrameDivideCount frames.
/// An item is only updated once its target rate (1 / thinks per second) has elapsed.
/// </summary>
public class LoadBalancerGuaranteed : Singleton<LoadBalancerGuaranteed>
{
    /// <summary>
    /// Register an item to be slowly updated
    /// </summary>
    /// <param name="item"></param>
    public void RegisterItem( ISlowUpdatable item ) {
        // Dropping any pending removal first means a deregister followed by a register in the same
        // cycle leaves the item registered.
        _unRegisterList.Remove( item );
        // Items already in the dictionary are not queued again, so a duplicate register never
        // resets their timing.
        if(_currentList.ContainsKey( item ) || _registerList.Contains( item )) {
            return;
        }
        else {
            _registerList.Add( item );
        }
    }


    /// <summary>
    /// DeRegister an item from being slowly updated.  
    /// Doesn't actually remove it from the load balancer immediantly, puts it into a 
    /// pending remove queue.
    /// </summary>
    /// <param name="item"></param>
    public void DeRegisterItem( ISlowUpdatable item ) {
        // Cancelling a pending add keeps a register followed by a deregister from inserting the
        // item in the next add pass.
        this._registerList.Remove( item );
        _unRegisterList.Add( item );
    }


    /// <summary>
    /// Internal dico of items we currently handle
    /// </summary>
    readonly Dictionary<ISlowUpdatable, LoadBalancerItem> _currentList;
    /// <summary>
    /// Internal list of items who are to be removed from the dico (we don't modify the dico in a loop)
    /// </summary>
    readonly List<ISlowUpdatable> _unRegisterList;
    /// <summary>
    /// Internal list of items who are to be added to the dico (we don't modify the dico in a loop)
    /// </summary>
    readonly List<ISlowUpdatable> _registerList;


    //Dictionary's enumerator. We store this between Updates to have something to traverse
    private Dictionary<ISlowUpdatable, LoadBalancerItem>.Enumerator _enumerator;

    //Indicates whatever we need to do the 'back-end' -> remove / add requested items from the prior batch. 
    [SerializeField]
    int _nextState = 2;


    /// <summary>
    /// Full passes per second over the item list, set each time the enumerator runs out: a pass
    /// that took 4 seconds gives 0.25.
    /// </summary>
    public double CycleRate;
    //How many items are processed each frame.
    [SerializeField] int _countPerFrame;

    //how many frames we spread the item list over.
    public int FrameDivideCount = 8;
    /// <summary>
    /// Network time at which the current pass began, used to work out CycleRate.
    /// </summary>
    private double _startTime;

    //constuctor
    public LoadBalancerGuaranteed() {
        _currentList = new Dictionary<ISlowUpdatable, LoadBalancerItem>();
        _enumerator = _currentList.GetEnumerator();
        _unRegisterList = new List<ISlowUpdatable>();
        _registerList = new List<ISlowUpdatable>();
        // Starting in state 2 runs RunFrame on an empty dictionary, which ends at once and moves
        // to state 0, so pending lists are applied on the next frames.
        _nextState = 2;
    }

    //Helper. Runs a single frames worth of updates.
    private void RunFrame() {
        //get time once per frame, and run as much of our item list as we need to.
        double time = uLink.NetworkTime.localTime;

        //nothing to process per frame, go back to the start
        if(_countPerFrame <= 0) {
            // With a zero count the loop below does nothing, so without this reset the balancer
            // would never reach the add/remove states again.
            _nextState = 0;
        }


        //for each update we're supposed to do
        for(int count = 0; count < _countPerFrame; count++) {
            //continue if we have more to do.
            if(_enumerator.MoveNext()) {
                //get the load balancer item of the enumerator
                LoadBalancerItem item = _enumerator.Current.Value;

                // check for null - We leave the cleanup of the classinstance to UnRegister.  Otherwise we'd have to rebuild the dico.
                if(item.Item.Equals( null ) == false) {
                    
                    // Inactive behaviours are skipped without touching LastUpdate, so on re-enable
                    // they update at once with the whole elapsed time as the tick.
                    if (item.Item.GetBehavior().isActiveAndEnabled && item.LastUpdate + item.TargetRate < time) {
                        try {
                            //send it as the elapsed time since last update.
                            item.Item.SlowUpdate((float)( time - item.LastUpdate ));
                            //set new update time
                            item.LastUpdate = time;
                        }
                        catch(System.Exception e) {
                            // Rethrowing ends this Update call, but the enumerator has already
                            // moved past the failing item, so the next frame carries on with the
                            // item after it.
                            Debug.LogError( "Exception in LoadBalancerGuaranteed: " + e.Message + "\n" + e.StackTrace, item.Item.GetBehavior() );
                            throw;
                        }
                    }
                }
                else {
                    // Destroyed Unity objects compare equal to null; they are queued for removal
                    // and dropped in the next state 0 pass.
                    _unRegisterList.Add(item.Item);
                }

            }
            //we are out of updates, back to the start.
            else {
                // A pass that finishes in the same network time step divides by zero and gives an
                // infinite rate.
                CycleRate = 1d / (uLink.NetworkTime.localTime - _startTime);

                //set the state to reset backend stuff
                _nextState = 0;
                // The rest of this frame's quota is dropped; the following frames do removals,
                // then additions, then start a new pass.
                break;
            }

        }
    }

    /// <summary>
    /// Called by Unity 'MonoBehavior' - called ONCE per frame *IF* its active (just remove the MonoBehavior if you don't need it)
    /// </summary>
    public void Update() {
        double time = uLink.NetworkTime.localTime;

        //Prior to this we've run out of our list of items to process. 
        //We want to perform removal and insertion of objects from our dictionary.
        //Do not remove / add in a dictionary enumeration loop.  All bets are off.

        //It is important to stagger the remove / register just in case the same item is in both lists - 
        //probably many Class Instances will get pooled, then reused - as a result the same item may be in both lists. 
        //we add / remove sequentually.  If it was removed and added, its added to the current list again.  If its added then removed, it's added then removed from
        //our two lists.
        if(this._nextState == 0) {
            //destroy class instance wrappers, and remove stale references to items from our indexing dico
            for(int index = 0; index < _unRegisterList.Count; index++) {
                // Items never added, or already removed, are skipped, so a duplicate deregister
                // does nothing.
                LoadBalancerItem b;
                if(_currentList.TryGetValue( _unRegisterList[index], out b )) {
                    _currentList.Remove( _unRegisterList[index] );
                    // The wrapper is cleared before going back to the pool so a pooled instance
                    // holds no stale reference.
                    b.Item = null;
                    Singleton<ClassInstancePool>.Instance.ReleaseInstance( b );
                }
            }

            //clear the list for insertion
            _unRegisterList.Clear();




            //prepare for adding 
            _nextState++;
        }
        else if(_nextState == 1) {
            //for each item
            for(int index = 0; index < _registerList.Count; index++) {
                var item = _registerList[index];

                //get a new instance
                var newItem = Singleton<ClassInstancePool>.Instance.GetNewInstance<LoadBalancerItem>();
                //set it up
                newItem.Item = item;
                // A thinks-per-second of zero gives an infinite rate, so that item never updates.
                newItem.TargetRate = 1f / item.GetThinksPerSecond();
                // The random offset of up to one period spreads items registered together: at 0.1
                // thinks per second the first update lands 10 to 20 seconds later.
                newItem.LastUpdate = time + ( newItem.TargetRate * Random.value ); //add some random offset to the update

                //add to dico
                this._currentList[item] = newItem;
            }

            //clear list
            _registerList.Clear();

            //get a new enumerator
            this._enumerator = this._currentList.GetEnumerator();
            // The enumerator is taken only after every change to the dictionary, because changing
            // a dictionary invalidates any enumerator taken before.
            _startTime = uLink.NetworkTime.localTime;
            //how many expected 'per frame'
            _countPerFrame = Mathf.CeilToInt( (float)this._currentList.Count / (float)FrameDivideCount ) + 1;



            //next state
            _nextState++;
        }
        else if(_nextState == 2) {
            // Items whose time has come update one frame at a time; a pass always ends with a
            // state 0 frame and a state 1 frame in which no item updates.
            RunFrame();
        }

    }

    /// <summary>
    /// Best not use this post game init - creates garbage.  Its a reset.
    /// </summary>
    public void Clear() {
        this._registerList.Clear();
        this._unRegisterList.Clear();
        this._currentList.Clear();

        // A fresh enumerator is needed because the old one was invalidated by the Clear.
        this._enumerator = this._currentList.GetEnumerator();
    }
}
