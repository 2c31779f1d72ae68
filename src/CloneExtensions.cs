using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Needs extension into other utilities maybe
/// </summary>
public static class CloneExtensions
{
    /// <summary>
    /// Per runtime type; a type with no public Clone is never cached, so it is looked up and warned
    /// about on each call.
    /// </summary>
    static Dictionary<System.Type, MethodInfo> _cloneMethodCache = new Dictionary<System.Type, MethodInfo>();

    public static T TryClone<T>(this T obj) where T : class
    {
        if(obj == null)
        {
            return null;
        }
        System.Type t = obj.GetType();

        MethodInfo cloneMethod;
        if (!_cloneMethodCache.TryGetValue(t, out cloneMethod))
        {
            // AOT will need a uLink weaver updated to generate clone methods so we can perform
            //  this behaviour. Or a complete method of copying serializable fields isn't hard to implement
            // http://stackoverflow.com/questions/1744705/list-available-fields-and-get-value-by-reflection-c
            cloneMethod = t.GetMethod("Clone", BindingFlags.Instance | BindingFlags.Public);

            // Default behaviour, return existing value
            if(cloneMethod == null)
            {
                Debug.LogWarning(string.Format("Missing Clone Method in type {0}: You may need to rebuild your AOT!", t));
                // Without a Clone method the same instance is returned, so callers may share it.
                return obj;
            }
            _cloneMethodCache[t] = cloneMethod;
        }

        // Whatever Clone returns is cast to T; a mismatched return type throws here.
        return (T)cloneMethod.Invoke(obj, null);
    }
}
