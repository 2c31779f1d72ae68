/*
 * Player variant of MemoryObject that follows PlayerStatManager death and respawn events. While
 * the player is dead, position reports stop. A respawn moves the cached position to the spawn
 * point and reports it at once. It also records the time of the last reported move.
 */
using UnityEngine;

public class MemoryObjectPlayer : MemoryObject
{
    private float _lastUpdate;
    private PlayerStatManager _statManager;

    public bool Dead;

    protected override void Awake()
    {
        base.Awake();

        _statManager = GetComponent<PlayerStatManager>();

        // PlayerStatManager must be on the same GameObject; these handlers are removed again in
        // OnDestroy.
        _statManager.OnPlayerDied += OnPlayerDied;
        _statManager.OnPlayerRespawned += OnPlayerRespawned;
    }

    private void OnPlayerRespawned(Vector3 spawnPosition)
    {
        Dead = false;
        LastPosition = spawnPosition;

        this.PositionChanged(this);
    }

    private void OnPlayerDied()
    {
        Dead = true;
    }

    public override float SlowUpdate(float delta)
    {
        // A dead player skips the leash check, so the tracked position stays where they died until
        // the respawn event.
        if (Dead) return 0;

        if (this.PositionChanged == null) return 0;
        Vector3 diffenceVector = this.transform.position - this.LastPosition;
        if (diffenceVector.sqrMagnitude < this.LeashDistance * this.LeashDistance) return 0;


        this.LastPosition = this.transform.position;
        _lastUpdate = Time.time;
        this.PositionChanged(this);
        return 15;
    }

    protected override void OnEntityReset()
    {
        _lastUpdate = Time.time;
    }

    public float GetLastUpdateTime()
    {
        return _lastUpdate;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        _statManager.OnPlayerDied -= OnPlayerDied;
        _statManager.OnPlayerRespawned -= OnPlayerRespawned;
    }

}
