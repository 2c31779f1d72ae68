/*
 * A scriptable asset holding an effect tree rooted at a group and forwarding Trigger to that root.
 * Before serialization the root is written as JSON together with its assembly qualified type name
 * into TreeJsonData, and after deserialization it is rebuilt from that data.
 */
using ParadoxNotion.Serialization;
using UnityEngine;

[SDKScript(Full=true)]
[CreateAssetMenu(menuName = "Assets/Impulse Effect Asset")]
[HurtDBPublish]
public class ImpulseEffectAsset : HurtDataBaseScriptableObject, ISerializationCallbackReceiver
{
    public ImpulseEffectGroup RootEffect = new ImpulseEffectGroup();
    [SerializeField][HideInInspector]
    public DerivedComponentJsonDataRow TreeJsonData = new DerivedComponentJsonDataRow();

    public void Trigger(ImpulseEffectContext context)
    {
        if (RootEffect != null)
        {
            RootEffect.Trigger(context);
        }
    }

    public void OnBeforeSerialize()
    {
        // A null root leaves the previous TreeJsonData in place.
        if(RootEffect != null)
        {
            var rootSystemType = RootEffect.GetType();

            DerivedComponentJsonDataRow data = new DerivedComponentJsonDataRow()
            {
                AssemblyQualifiedName = rootSystemType.AssemblyQualifiedName
            };
            data.JsonText = JSONSerializer.Serialize(rootSystemType, RootEffect, false, data.SerializedObjects);
            
            TreeJsonData = data;
        }
    }

    public void OnAfterDeserialize()
    {
        // Without stored data, the early return leaves RootEffect as it was.
        if (TreeJsonData == null || TreeJsonData.AssemblyQualifiedName == null)
        {
            return;
        }

        // Looks up the stored type by name and casts the result to ImpulseEffectGroup.
        RootEffect =
            (ImpulseEffectGroup)JSONSerializer.Deserialize(
                System.Type.GetType(TreeJsonData.AssemblyQualifiedName),
                TreeJsonData.JsonText,
                TreeJsonData.SerializedObjects
            );
    }
}
