/*
 * Server-side damage source: Start configures one reusable damage effect and starts DoDamage,
 * which every DamageFrequency seconds damages each tracked object within DamageRadius and then
 * asks other peers to play ClientSoundConfig at the dummy. ApplyToObject rewrites the shared
 * effect and source data for each target before applying them, so position and direction are
 * current for that call.
 */
using System.Collections;
using UnityEngine;
using uLink;

public class TrainingDummy : HurtMonoBehavior
{
    public bool IsHeadshot;

    public float DamageRadius;

    public float DamageAmount;

    public float DamageFrequency;

    public ImpulseSoundConfig ClientSoundConfig;

    private readonly EntityEffectSourceData _sourceData = new EntityEffectSourceData();

    private readonly EntityEffectFluidBasic _effect = new EntityEffectFluidBasic();

    public void Start()
    {
        // Clients neither configure the effect nor run the damage loop; they only play the sound
        // through the RPC.
        if (uLink.Network.isClient)
        {
            return;
        }
        _effect.EffectType = EntityFluidEffectKeyDatabase.Instance.Damage;
        _effect.ModifierType = EEntityEffectFluidModifierType.AddValueWithMods;
        _effect.ApplyToFriendly = true;
        StartCoroutine("DoDamage");
    }

    public IEnumerator DoDamage()
    {
        while (true)
        {
            using (System.Collections.Generic.List<ITrackedObject>.Enumerator enumerator =  Singleton<EntityTracker>.Instance.GetNearestNeighboursUnsorted(transform.position, DamageRadius).GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    ITrackedObject nearTrackedObject = enumerator.Current;
                    // The neighbour query is unsorted and its results are checked again by
                    // distance, so only objects strictly closer than DamageRadius are hit.
                    if ((nearTrackedObject.GetGameObject().transform.position - transform.position).magnitude < DamageRadius)
                    {
                        ApplyToObject(nearTrackedObject);
                    }
                }
            }
            // The sound RPC goes out every cycle, whether or not anything was in range.
            RunClientEffect();
            yield return new WaitForSeconds(DamageFrequency);
        }
    }

    private void RunClientEffect()
    {
        RPC("RPCRunClientEffect", uLink.RPCMode.Others);
    }

    private void ApplyToObject(ITrackedObject trackedObject)
    {
        EntityStats stats = trackedObject.ReferenceCache.Stats;
        // The amount is negated so the effect subtracts DamageAmount.
        _effect.Amount = -DamageAmount;
        _sourceData.EntitySource = gameObject;
        _sourceData.HasLocation = true;
        _sourceData.Location = transform.position;
        _sourceData.Hitbox = ((!IsHeadshot) ? EHitboxItem.Chest : EHitboxItem.Head);
        // Velocity points from the dummy to the target, and the normal points back at the dummy.
        _sourceData.Velocity = stats.transform.position - transform.position;
        _sourceData.Normal = -_sourceData.Velocity.normalized;
        _sourceData.SourceDescriptionKey = "Training Dummy";
        _effect.Apply(stats, _sourceData, _sourceData.Hitbox, 1f);
    }

    [RPC]
    public void RPCRunClientEffect()
    {
        if (ClientSoundConfig == null)
        {
            return;
        }
        Singleton<AudioManager>.Instance.Play(ClientSoundConfig, transform.position);
    }
}
