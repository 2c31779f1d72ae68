/*
 * Marker attribute that carries a single SceneOnly flag.
 */
using System;

public class ResolveProxyReferencesAttribute : Attribute
{
    public bool SceneOnly;
}
