/*
 * Asset holding a RarityPicker that is persisted through JSON. OnBeforeSerialize records the
 * picker's concrete type name and its JSON text in PickerJson. OnAfterDeserialize rebuilds Picker
 * from that row, so a subclass of RarityPicker comes back as the same type.
 */
using UnityEngine;
using ParadoxNotion.Serialization;
using System;

[SDKScript(Full = true)]
[UnityEngine.CreateAssetMenuAttribute(menuName = "Level/Spawns/Rarity Mapping")]
public class RarityMapping : HurtDataBaseScriptableObject, UnityEngine.ISerializationCallbackReceiver
{
    [UnityEngine.HideInInspector]
    public DerivedComponentJsonDataRow PickerJson;
    public RarityPicker Picker = new RarityPicker();

    public void OnBeforeSerialize()
    {
        PickerJson = new DerivedComponentJsonDataRow { AssemblyQualifiedName = Picker.GetType().AssemblyQualifiedName };

        PickerJson.JsonText = JSONSerializer.Serialize(Picker.GetType(), Picker, false, PickerJson.SerializedObjects);

    }

    public void OnAfterDeserialize()
    {
        // If the deserialized object is not a RarityPicker, the as cast leaves Picker null.
        Picker = JSONSerializer.Deserialize(Type.GetType(PickerJson.AssemblyQualifiedName), PickerJson.JsonText, PickerJson.SerializedObjects) as RarityPicker;
    }
}
