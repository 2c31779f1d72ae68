using System.Collections.Generic;

/// <summary>
/// Anything that carries item components: a live item or the generator asset it came from.
/// </summary>
public interface IItemComponentObject
{
    T GetComponent<T>(bool throwIfMissing = false) where T : ItemComponentBase;

    IList<T> GetComponents<T>(IList<T> buffer = null) where T : ItemComponentBase;

    T GetComponentByInterface<T>() where T : class;

    IList<T> GetComponentsByInterface<T>(IList<T> buffer = null) where T : class;
}
