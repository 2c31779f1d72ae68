/*
 * Generic component lookup: typed queries are constrained to T2, and interface queries accept any
 * class type.
 */
using UnityEngine;
using System.Collections.Generic;

[SDKScript(Full = true)]
public interface IComponentizedObject<T2>
{
    T GetComponent<T>( bool throwError = false ) where T : T2;
    /// <summary>
    /// Plural queries accept an optional list cache and return an IList.
    /// </summary>
    IList<T> GetComponents<T>( IList<T> cache = null ) where T : T2;
    T GetComponentByInterface<T>() where T : class;
    IList<T> GetComponentsByInterface<T>( IList<T> cache = null ) where T : class;
}
