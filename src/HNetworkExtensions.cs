/*
 * Finds a GameObject's or Component's HNetworkView through its transform, and writes or reads an
 * HNetworkViewID on a uLink BitStream.
 */
using uLink;

public static class HNetworkExtensions
{
    public static HNetworkView HNetworkView(this UnityEngine.GameObject gameObject)
    {
        return RefTrackedBehavior<HNetworkView>.GetByTransform(gameObject.transform);
    }

    public static HNetworkView HNetworkView(this UnityEngine.Component component)
    {
        return RefTrackedBehavior<HNetworkView>.GetByTransform(component.transform);
    }

    public static void WriteHNetworkViewID(this BitStream stream, HNetworkViewID view)
    {
        view.WriteToStream(stream);
    }

    /// <summary>
    /// Reads exactly what WriteHNetworkViewID writes, so the two must stay paired.
    /// </summary>
    public static HNetworkViewID ReadHNetworkViewID(this BitStream stream)
    {
        return new HNetworkViewID(stream);
    }
}
