/*
 * Tracks a plant's growth on the server as two server times, planted and ripe, MaxGrowthTime
 * apart. Whenever these are set or restored, _isInitialized is cleared, so the next SlowUpdate
 * sends them to clients as a buffered SyncP RPC. NetworkStart also schedules that send one second
 * later. OnRipe fires on the tick the ripe time is reached.
 */
using UnityEngine;
using UnityEngine.Events;
using uLink;

public class GrowingPlantServer : SlowUpdater, IComponentSerializable
{
    public float MaxGrowthTime;
    public UnityEvent OnRipe;

    private double _timePlanted;
    private double _timeRipe;
    private bool _isRipe;
    private bool _isInitialized;

    public override void NetworkStart()
    {
        _timePlanted = uLink.NetworkTime.serverTime;
        _timeRipe = _timePlanted + MaxGrowthTime;
        
        this.gameObject.SendMessageToAllChildren("OnNetInstantiate", SendMessageOptions.DontRequireReceiver);
        _isRipe = false;
        _isInitialized = false;
        Invoke("SyncToClient", 1f);
    }

    private void SyncToClient()
    {
        this.RemoveRPCsByName("SyncP");
        this.RPC("SyncP", uLink.RPCMode.OthersBuffered, _timePlanted, _timeRipe);
        _isInitialized = true;
    }

    public void OnSpawned()
    {
        _timePlanted -= UnityEngine.Random.Range(0f, MaxGrowthTime);
        _isInitialized = false;
    }

    public override float SlowUpdate(float tickSizes)
    {
        if (!_isInitialized)
        {
            SyncToClient();
        }
        if (_isRipe)
            return 0;
        _isRipe = uLink.NetworkTime.serverTime >= _timeRipe;
        if (_isRipe)
        {
            OnRipe.SafeInvoke();
            return 1;
        }
        return 0;
    }

    public void SerializeForSave(uLink.BitStream stream)
    {
        // Saves the planting time as an offset from now, e.g. -50 for a plant placed 50 s ago.
        // Loading at server time 1000 with MaxGrowthTime 300 restores planted 950 and ripe 1250.
        var time = this._timePlanted - uLink.NetworkTime.serverTime;
        stream.WriteDouble(time);
    }

    public void DeSerializeForSave(uLink.BitStream stream)
    {
        var time = stream.ReadDouble();
        this._timePlanted = uLink.NetworkTime.serverTime + time;
        this._timeRipe = this._timePlanted + MaxGrowthTime;
        _isInitialized = false;
    }
}
