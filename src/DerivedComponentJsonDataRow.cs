/*
 * Serializable record pairing a type name string and JSON text with a list of Unity object
 * references.
 */
using System;
using System.Collections.Generic;

[Serializable]
[SDKScript]
public class DerivedComponentJsonDataRow
{
    public string AssemblyQualifiedName;
    public string JsonText;
    public List<UnityEngine.Object> SerializedObjects = new List<UnityEngine.Object>();
}
