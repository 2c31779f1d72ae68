/*
 * Defines an on/off effect asset that plays three event groups on a target: StartEvent when
 * applied, RepeatEvent on each retrigger and EndEvent on removal. Before EndEvent runs, Remove
 * undoes the effect entries of StartEvent when RemoveOnFinish is set. Unity does not serialize the
 * groups directly. OnBeforeSerialize writes each one to a JSON row, and OnAfterDeserialize reads
 * them back and builds the shared source data that every applied event carries, with NameKey as
 * its description. All three groups run through ApplyGroup.
 */
using System;
using System.Collections.Generic;
using ParadoxNotion.Design;
using ParadoxNotion.Serialization;
using UnityEngine;

[SDKScript(Full = true)]
[HurtDBPublish]
public abstract class EntityBinaryEffect : HurtDataBaseScriptableObject, ISerializationCallbackReceiver
{
    [NonSerialized, AllowDerived]
    public EntityEventGroup StartEvent;

    [NonSerialized, AllowDerived]
    public EntityEventGroup RepeatEvent;

    [NonSerialized, AllowDerived]
    public EntityEventGroup EndEvent;

    [HideInInspector]
    public DerivedComponentJsonDataRow StartEventJson;

    [HideInInspector]
    public DerivedComponentJsonDataRow RepeatEventJson;

    [HideInInspector]
    public DerivedComponentJsonDataRow EndEventJson;

    public bool Serialized = true;

    public bool ResetOnRespawn = true;

    public float RetriggerStartDelay = 0.0f;

    public float RetriggerTime = 5.0f;

    public Sprite Icon;

    [LocalizationKey]
    public string NameKey;

    [LocalizationKey]
    public string DescriptionKey;

    public bool Stackable;

    public bool RemoveOnFinish = true;

    protected int _binaryEffectId;

    /// <summary>
    /// Created in OnAfterDeserialize and passed to every event and effect this asset applies; it is
    /// null until then.
    /// </summary>
    private EntityEffectSourceData _sourceData;

    public string LocalizedName {
        get {
            // Falls back to the asset's own name when no localization key is set.
            if (string.IsNullOrEmpty(NameKey)) {
                return name;
            }
            return LocalizationUtilities.TryTranslation(NameKey);
        }
    }

    public string LocalizedDescription {
        get { return LocalizationUtilities.TryTranslation(DescriptionKey); }
    }

    public void ApplyEffect(BinaryEffectInstance instance, EntityStats target) {
        ApplyGroup(target, StartEvent);
    }

    public int GetId() {
        return _binaryEffectId;
    }

    public void SetId(int id) {
        _binaryEffectId = id;
    }

    /// <summary>
    /// Because StartEvent's effects are removed before EndEvent is applied, the end events act on a
    /// target that no longer carries the start effects.
    /// </summary>
    public void Remove(BinaryEffectInstance instance, EntityStats target) {
        if (RemoveOnFinish) {
            RemoveGroup(target, StartEvent);
        }

        ApplyGroup(target, EndEvent);
    }

    /// <summary>
    /// Only entries that are nested groups are opened, and only one level deep. Inside them, effect
    /// entries are applied straight to the target and other entries go to the target's HandleEvent.
    /// A group nested inside a nested group goes to HandleEvent whole, and all top-level entries
    /// that are not groups, effect entries included, go to HandleEvent.
    /// </summary>
    private void ApplyGroup(EntityStats target, EntityEventGroup eventGroup) {
        if (eventGroup == null) {
            return;
        }

        foreach (EntityEventData entityEventData in eventGroup.Events) {
            var group = entityEventData as EntityEventDataEventGroup;
            if (group != null) {
                List<EntityEventData> events = group.EventGroup;
                for (int index = 0; index < events.Count; index++) {
                    var effect = events[index] as EntityEventDataEntityEffect;
                    if (effect != null) {
                        effect.Effect.Apply(target, _sourceData);
                    }
                    else {
                        target.HandleEvent(events[index], _sourceData);
                    }
                }
            }
            else {
                target.HandleEvent(entityEventData, _sourceData);
            }
        }
    }

    /// <summary>
    /// Follows the same one-level walk as ApplyGroup, but only effect entries, at the top level or
    /// inside a nested group, are removed. All other events are skipped.
    /// </summary>
    private void RemoveGroup(EntityStats target, EntityEventGroup eventGroup) {
        if (eventGroup == null) {
            return;
        }

        foreach (EntityEventData entityEventData in eventGroup.Events) {
            var group = entityEventData as EntityEventDataEventGroup;
            if (group != null) {
                List<EntityEventData> events = group.EventGroup;
                for (int index = 0; index < events.Count; index++) {
                    var effect = events[index] as EntityEventDataEntityEffect;
                    if (effect != null) {
                        effect.Effect.Remove(target);
                    }
                }
            }
            else {
                var effectEvent = entityEventData as EntityEventDataEntityEffect;
                if (effectEvent != null) {
                    effectEvent.Effect.Remove(target);
                }
            }
        }
    }

    public void RepeatTrigger(BinaryEffectInstance instance, EntityStats target) {
        ApplyGroup(target, RepeatEvent);
    }

    public abstract bool IsRemovable();

    public void OnBeforeSerialize() {
        StartEventJson = SerializeGroup(StartEvent);
        RepeatEventJson = SerializeGroup(RepeatEvent);
        EndEventJson = SerializeGroup(EndEvent);
    }

    /// <summary>
    /// A missing group becomes a null row, which DeSerializeGroup turns back into null, so an unset
    /// group stays unset across a save and load.
    /// </summary>
    private DerivedComponentJsonDataRow SerializeGroup(EntityEventGroup group) {
        if (group == null) { return null;}

        var row = new DerivedComponentJsonDataRow()
        {
            AssemblyQualifiedName = typeof(EntityEventGroup).AssemblyQualifiedName
        };
        row.JsonText = JSONSerializer.Serialize(typeof(EntityEventGroup), group, false, row.SerializedObjects);
        return row;
    }

    public void OnAfterDeserialize() {
        StartEvent = DeSerializeGroup(StartEventJson);
        RepeatEvent = DeSerializeGroup(RepeatEventJson);
        EndEvent = DeSerializeGroup(EndEventJson);

        _sourceData = new EntityEffectSourceData()
        {
            SourceDescriptionKey = NameKey
        };
    }

    private EntityEventGroup DeSerializeGroup(DerivedComponentJsonDataRow row) {
        if (row == null || string.IsNullOrEmpty(row.JsonText)) {
            return null;
        }
        return (EntityEventGroup)JSONSerializer.Deserialize(typeof(EntityEventGroup), row.JsonText, row.SerializedObjects);
    }
}
