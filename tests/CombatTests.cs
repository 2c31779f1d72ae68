using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Stats, effects and combat: damage through fluid effects, binary effects that carry
/// effects for their lifetime, and the antilag hint hashes that pair client hints with shots.
/// </summary>
public class CombatTests
{
    /// <summary>An entity with stats that hold the given fluid effects, each initialised on it.</summary>
    internal static EntityStats Entity(params StandardEntityFluidEffect[] effects)
    {
        var entity = new GameObject("Entity");
        entity.AddComponent<HNetworkView>();
        var stats = entity.AddComponent<EntityStats>();
        foreach (var effect in effects)
        {
            stats.AddFluidEffect(effect);
            effect.Initialise(stats);
        }
        return stats;
    }

    static EntityEffectFluid Fluid(EntityFluidEffectKey key, EEntityEffectFluidModifierType type, float amount)
    {
        return new EntityEffectFluid(key, type, amount);
    }

    [Fact]
    public void BinaryEffectAppliesItsStartEffectsUntilItRunsOutAndDamageTakesImpactMultipliers()
    {
        using (var server = new HeadlessServer())
        {
            try
            {
                uLink.Network.isServer = true;
                var key = ScriptableObject.CreateInstance<EntityFluidEffectKey>();
                var health = new StandardEntityFluidEffect(100f, 0f) { MinValue = 0f, MaxValue = 100f, EffectKey = key };
                var stats = Entity(health);

                // Bleeding drains health while it lasts; its start event goes through HandleEvent.
                var bleeding = ScriptableObject.CreateInstance<AppliedEntityBinaryEffect>();
                bleeding.StartEvent = new EntityEventGroup(new EntityEventDataEntityEffect
                {
                    Type = EEntityFluidEventType.ApplyEntityEffect,
                    Effect = Fluid(key, EEntityEffectFluidModifierType.Continuous, -2f)
                });
                stats.AddBinaryEffect(bleeding, 3f);
                Assert.Equal(-2f, health.GetVelocity());

                // A vulnerability of +50 % makes a 30 point hit take 45.
                Fluid(key, EEntityEffectFluidModifierType.ImpactMultiplier, 0.5f).Apply(stats);
                float fraction = Fluid(key, EEntityEffectFluidModifierType.AddValueWithMods, -30f).Apply(stats);
                Assert.Equal(55f, health.Value, 3);
                Assert.Equal(-0.45f, fraction, 3);
                // A pure add ignores the multiplier; health stops at its minimum.
                Fluid(key, EEntityEffectFluidModifierType.AddValuePure, -80f).Apply(stats);
                Assert.Equal(0f, health.Value);

                stats.SlowUpdate(3.5f);
                Assert.False(stats.HasBinaryEffect(bleeding));
                Assert.Equal(0f, health.GetVelocity());
            }
            finally { uLink.Network.isServer = false; }
        }
    }

    [Fact]
    public void MeleeCreatureAttackDamagesATargetInReachInFrontOfIt()
    {
        using (var server = new HeadlessServer())
        {
            new GameObject("Tracker").AddComponent<EntityTracker>();
            server.Frames(1);
            // The level's script reference list with the damage key, resolved as level loading does.
            var refs = ScriptableObject.CreateInstance<HackyScriptReferencesList>();
            var keys = refs.EntityEffectDatabase = ScriptableObject.CreateInstance<EntityFluidEffectKeyDatabase>();
            keys.Damage = ScriptableObject.CreateInstance<EntityFluidEffectKey>();
            RuntimeAssetManager.Instance.RefListProxy = refs;
            RuntimeAssetManager.Instance.ResolveProxies();
            var health = new StandardEntityFluidEffect(100f, 0f) { MinValue = 0f, MaxValue = 100f, EffectKey = keys.Damage };
            var target = Entity(health).gameObject.AddComponent<MemoryObject>();
            target.transform.position = new Vector3(0f, 0f, 0.5f);
            var creature = new GameObject("Creature");
            creature.AddComponent<HNetworkView>();
            var melee = creature.AddComponent<AIControlAdapterCombatMelee>();
            creature.AddComponent<MemoryObject>().ResetEntity();
            target.ResetEntity();
            server.Frames(1);

            // Half a unit straight ahead, within its reach of 1: the default 70 is taken.
            melee.AttackTarget(target);
            Assert.Equal(30f, health.Value);
        }
    }

    [Theory]
    [InlineData(256, 0, 0, 1)]
    public void AntilagHintHashesOfDifferentShotsInOneTickDiffer(int viewA, int eventA, int viewB, int eventB)
    {
        // 11 bits of tick, 11 of view id and 8 of event index: distinct shots must not share a hash,
        // or one player's hint overwrites another's and the hit is denied.
        Assert.NotEqual(AntilagHintManager.CalculateHash(100, viewA, eventA), AntilagHintManager.CalculateHash(100, viewB, eventB));
        Assert.Equal(AntilagHintManager.CalculateHash(100, viewA, eventA), AntilagHintManager.CalculateHash(100 + 2048, viewA, eventA));
    }

    [Fact]
    public void FanWeaponGetsOneScatterOffsetPerProjectile()
    {
        using (var server = new HeadlessServer())
        {
            new GameObject("Ballistics").AddComponent<BallisticsManagerServer>();
            // What CharacterAttackConfiguration.FireProjectile asks for a three-projectile fan.
            var offsets = Singleton<BallisticsManagerBase>.Instance.GetScatterPattern(EProjectileScatterPattern.Fan, 3);
            Assert.Equal(new[] { -0.5f, 0f, 0.5f }, offsets.Select(o => o.y));
        }
    }

    [Fact]
    public void PooledExplosivePlacedAgainComesOutUnarmed()
    {
        using (var world = new ItemWorld())
        {
            world.Host();
            var config = WorldTests.NetworkPrefab<ExplosiveDynamicServer>("C4").GetComponent<NetworkInstantiateConfig>();
            (config.PoolServer, config.InitialPoolServer) = (true, 1);
            NetworkObjectPool.Instance.InitializePools(true);
            var manager = HNetworkManager.Instance;
            var first = manager.NetInstantiate(config, Vector3.zero, Quaternion.identity).GetComponent<ExplosiveDynamicServer>();
            first.ArmServer();
            manager.NetDestroy(first.networkView);

            var second = manager.NetInstantiate(config, Vector3.one, Quaternion.identity).GetComponent<ExplosiveDynamicServer>();
            Assert.Same(first, second);
            Assert.False(second.IsArmed);
        }
    }
}
