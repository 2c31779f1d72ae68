/*
 * Abstract base for game mode logic tied to a configuration asset of type T. It registers with the
 * LoadBalancer on enable and deregisters on destroy, and gives it ThinksPerSecond through
 * GetThinksPerSecond. Player, level and save hooks are empty virtuals for subclasses to override,
 * and only IsDead must be implemented.
 */
using System.Collections.Generic;
using UnityEngine;

[ResolveProxyReferences(SceneOnly = true), SDKScript(Exclude = true)]
public abstract class GameModeBase<T> : LevelSingleton<GameModeBase<T>>, IGameMode, ISlowUpdatable where T : GameModeConfiguration
{
    public T Configuration { get; private set; }

    public float ThinksPerSecond = 1;

    public virtual void PlayerConnected(PlayerSession session)
    {

    }

    public virtual void PlayerDisconnected(PlayerSession session)
    {

    }

    public virtual void PlayerKilled(PlayerIdentity session, EntityEffectSourceData source)
    {
    }

    public virtual void PlayerLoaded(PlayerSession session)
    {

    }

    public GameModeConfiguration GetConfiguration()
    {
        return Configuration;
    }

    public virtual void PlayerEntitySpawned(PlayerSession session)
    {

    }

    public void SetConfiguration(GameModeConfiguration gameModeConfiguration)
    {
        // The as cast leaves Configuration null instead of throwing when the given configuration
        // is not a T.
        Configuration = gameModeConfiguration as T;
    }

    public void OnEnable()
    {
        LoadBalancer.Instance.RegisterItem(this);
    }

    public void OnDestroy()
    {
        // Checked first so that a destroy during teardown doesn't reach LoadBalancer.Instance when
        // no balancer exists.
        if (LoadBalancer.HasInstance())
            LoadBalancer.Instance.DeRegisterItem(this);
    }

    public float GetThinksPerSecond()
    {
        return ThinksPerSecond;
    }

    public virtual float SlowUpdate(float tickSizes)
    {
        return 0;
    }

    public MonoBehaviour GetBehavior()
    {
        return this;
    }

    public virtual void SpawnOptionSelected(int optionIndex, PlayerSession player)
    {

    }

    public virtual void OnRemovePlayerEntity(PlayerSession session)
    {

    }

    public virtual void OnLevelLoadedServer()
    {
    }

    public virtual void WriteToSave(uLink.BitStream stream)
    {
    }

    public virtual void OnLevelLoadedCommon()
    {
    }

    public virtual void ReadFromSave(uLink.BitStream stream)
    {
    }

    public abstract bool IsDead(PlayerIdentity identity);

    public virtual List<ItemObject> GetInventoryDrop(PlayerIdentity ident, Inventory storage, bool ignoreAmberProtected = false)
    {
        // By default nothing drops, and each call returns a new empty list.
        return new List<ItemObject>();
    }
}
