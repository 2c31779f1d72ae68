/// <summary>
/// Something an AI can perceive: a tracked object with a cached position, an id, a game object
/// and a reference cache. Implemented by MemoryObject and MemoryObjectStatic.
/// </summary>
[SDKScript]
public interface IPerceivableObject : ITrackedObject
{
}
