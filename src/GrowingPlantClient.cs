/*
 * Shows a plant's growth stage on clients by activating the stage at a computed index and hiding
 * every other one. The index comes from the planting and ripening server times that SyncP
 * supplies. Until SyncP arrives the ripe time is double.MaxValue, so the first stage stays shown.
 * Once ripe, OnRipe fires and further updates return early.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using uLink;

public class GrowingPlantClient : SlowUpdater
{
    public GameObject[] Stages;
    public bool SetScale;
    public float[] Scales;
    public UnityEvent OnRipe;
    private bool _isRipe;
    private double _timePlanted;
    private double _timeRipe;

    public override void OnNetInstantiate()
    {
        _isRipe = false;
        _timePlanted = uLink.NetworkTime.serverTime;
        _timeRipe = double.MaxValue;
        UpdateGrowth();
        base.OnNetInstantiate();
    }

    public override float SlowUpdate(float tickSizes)
    {
        UpdateGrowth();
        return 0.05f;
    }

    private void UpdateGrowth()
    {
        if(_isRipe)
            return;
        double currentTime = uLink.NetworkTime.serverTime;
        this._isRipe = currentTime >= this._timeRipe;
        if (this._isRipe)
            OnRipe.SafeInvoke();
        double growthTime = currentTime - this._timePlanted;
        
        // Example: planted at 100, ripe at 400, with four stages gives 100 s per stage, so at 250
        // the index is 1, and from 400 on it is clamped to 3, the last stage.
        var timePerStage = (this._timeRipe - this._timePlanted)/(Stages.Length - 1);

        var stageIndex = Mathf.Min(Stages.Length - 1, (int)(growthTime / timePerStage));

        for (int i = Stages.Length - 1; i >= 0; i--)
        {
            if (i != stageIndex)
            {
                Stages[i].SetActive(false);
            }
            else
            {
                Stages[i].SetActive(true);
            }            
        }
    }

    [RPC]
    public void SyncP(double timePlanted, double timeRipe)
    {
        _timePlanted = timePlanted;
        this._timeRipe = timeRipe;
        UpdateGrowth();   
    }
}
