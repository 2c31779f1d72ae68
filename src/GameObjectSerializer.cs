/*
 * Saves and restores a GameObject's transform and the custom state of its serializable components.
 * GetContainer asks each component implementing IComponentSerializable to write itself into its
 * own bit stream and stores the bytes under the component's type name, together with position,
 * rotation, RootGuid and LastNetworkViewId. LoadFromContainer reverses this by finding each
 * component again by that name and handing it its bytes.
 */
using System;
using UnityEngine;

[SDKScript]
public class GameObjectSerializer
    : RefTrackedBehavior<GameObjectSerializer>
{
    public string RootGuid;
    public int LastNetworkViewId = 0;

    public bool SerializeObject = true;

    public virtual HurtworldSerialization.GameObjectSerializationContainer GetContainer()
    {
        // Turning SerializeObject off leaves this object out of saving; LoadFromContainer turns it
        // back on.
        if (!SerializeObject)
            return null;

        var serComps = gameObject.GetComponentsByInterface<IComponentSerializable>();

        // create custom data container
        var customDataContainers = new HurtworldSerialization.SerializationComponentCustomData[serComps.Length];

        for (int i = 0; i < serComps.Length; i++)
        {
            var customBitStream = new uLink.BitStream(false);
            var customDataContainer = new HurtworldSerialization.SerializationComponentCustomData();

            var serComp = serComps[i];
            // Only the short type name is stored, and LoadFromContainer looks the component up by
            // it, so renaming a component type leaves its saved data unmatched.
            customDataContainer.ComponentType = serComp.GetType().Name;
            serComp.SerializeForSave(customBitStream);

            customDataContainer.Data = customBitStream._data;

            customDataContainers[i] = customDataContainer;
        }

        var container = new HurtworldSerialization.GameObjectSerializationContainer();
        container.Position = new HurtworldSerialization.Vector3Serializer {V3 = transform.position};
        container.Rotation = new HurtworldSerialization.QuaternionSerializer {Q = transform.rotation};
        container.LastNetworkViewId = LastNetworkViewId;
        container.Guid = RootGuid;
        container.ComponentData = customDataContainers;

        return container;
    }

    public virtual void LoadFromContainer(HurtworldSerialization.GameObjectSerializationContainer container)
    {
        SerializeObject = true;

        transform.position = container.Position.V3;
        transform.rotation = container.Rotation.Q;

        // Deserialize components
        foreach (var componentData in container.ComponentData)
        {
            try
            {
                var componentType = componentData.ComponentType;

                // A missing component is logged and skipped, but any exception, including a found
                // component that does not implement IComponentSerializable, ends the loop, so
                // later components keep their current state.
                var serializableComponent = GetComponent(componentType);

                if (serializableComponent == null)
                {
                    Debug.Log("Failed to find custom component for data deserialization " + componentType, this);
                    continue;
                }

                // Deserialize normally
                IComponentSerializable constructableObject = (IComponentSerializable) serializableComponent;

                var bitStream = new uLink.BitStream(componentData.Data, false);
                constructableObject.DeSerializeForSave(bitStream);
            }
            catch (Exception ex)
            {
                //If this code fails, it means there is a problem with the way your objects are deserializing themselves... or you have a old save file
                Debug.Log("Deserializing container failed, possibly old savegame file " + gameObject.name + " " + name + " " + ex.Message + " " + ex.StackTrace);
                break;
            }
        }
    }
}
