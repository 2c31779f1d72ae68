/*
 * Holds one EffectZoneConfiguration for effect zones and stores it as a JSON row, because the
 * field itself is not serialized by Unity. Before serialization the configuration is written into
 * EffectJson, and after deserialization it is read back from it. ResolveProxyReferences resolves
 * references inside the wrapped effect.
 */
using System;
using ParadoxNotion.Design;
using ParadoxNotion.Serialization;
using UnityEngine;

[SDKScript(Full = true)]
public class EffectZoneBuilder : HurtMonoBehavior, IEffectZoneBuilder, ISerializationCallbackReceiver, IProxyResolutionCallback {

    [SerializeField]
    private DerivedComponentJsonDataRow EffectJson;

    [NonSerialized, AllowDerived]
    public EffectZoneConfiguration Effect;

    public EffectZoneConfiguration GetEffect() {
        return Effect;
    }

    public void OnBeforeSerialize() {
        // With no configuration, the JSON stored earlier is left untouched.
        if (Effect == null) {
            return;
        }

        Type effectType = typeof(EffectZoneConfiguration);

        this.EffectJson = new DerivedComponentJsonDataRow() {
            AssemblyQualifiedName = effectType.AssemblyQualifiedName,
        };

        // Serialization and deserialization both use the row's SerializedObjects list alongside
        // the JSON text.
        this.EffectJson.JsonText = JSONSerializer.Serialize(effectType,
            this.Effect,
            false,
            this.EffectJson.SerializedObjects);
    }

    public void OnAfterDeserialize() {
        if (this.EffectJson != null) {
            this.Effect = JSONSerializer.Deserialize<EffectZoneConfiguration>(this.EffectJson.JsonText, this.EffectJson.SerializedObjects);
        }
    }

    public new void ResolveProxyReferences() {
        Singleton<RuntimeHurtDB>.Instance.ResolveProxyReferencesForObject(Effect.Effect);
    }
}
