/*
 * An asset holding craftables of mixed concrete types. Craftables is an interface list, so it is
 * stored through CraftablesJson. Before serialization, each non-null craftable is written as JSON
 * along with its assembly-qualified type name. After deserialization, each row is turned back into
 * an object of that type. After proxy resolution, the list can append its craftables to
 * MergeIntoList.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[HurtDBPublish]
[SDKScript(Full=true)]
[CreateAssetMenu(fileName="RecipeList", menuName="Assets/Recipe List")]
public class RecipeList : ScriptableObject, IPostProxyResolutionCallback, ISerializationCallbackReceiver
{
    /// <summary>
    /// The list that receives these craftables after proxy resolution; null means no merge.
    /// </summary>
    public RecipeList MergeIntoList;

    [NonSerialized]
    [ParadoxNotion.Design.AllowDerived]
    public List<ICraftable> Craftables = new List<ICraftable>();

    [HideInInspector]
    public List<DerivedComponentJsonDataRow> CraftablesJson = new List<DerivedComponentJsonDataRow>();

    public RecipeList()
    {
    }

    public void OnAfterDeserialize()
    {
        // Cleared first so that repeated deserialization does not duplicate entries.
        this.Craftables.Clear();
        if (this.CraftablesJson == null)
        {
            return;
        }
        for (int i = 0; i < this.CraftablesJson.Count; i++)
        {
            DerivedComponentJsonDataRow item = this.CraftablesJson[i];
            // Type.GetType resolves the stored assembly-qualified name, and the row's
            // SerializedObjects supplies the object references recorded at serialization.
            this.Craftables.Add((ICraftable)ParadoxNotion.Serialization.JSONSerializer.Deserialize(Type.GetType(item.AssemblyQualifiedName), item.JsonText, item.SerializedObjects));
        }
    }

    public void OnBeforeSerialize()
    {
        this.CraftablesJson.Clear();
        for (int i = 0; i < this.Craftables.Count; i++)
        {
            ICraftable item = this.Craftables[i];
            // Null entries are dropped, so they are not saved.
            if (item != null)
            {
                Type type = item.GetType();
                DerivedComponentJsonDataRow derivedComponentJsonDataRow = new DerivedComponentJsonDataRow()
                {
                    AssemblyQualifiedName = type.AssemblyQualifiedName
                };
                derivedComponentJsonDataRow.JsonText = ParadoxNotion.Serialization.JSONSerializer.Serialize(type, item, false, derivedComponentJsonDataRow.SerializedObjects);
                this.CraftablesJson.Add(derivedComponentJsonDataRow);
            }
        }
    }

    public void OnPostProxyResolution()
    {
        if (this.MergeIntoList != null)
        {
            // Appends the same instances, so both lists share these craftable objects.
            this.MergeIntoList.Craftables.AddRange(this.Craftables);
        }
    }
}
