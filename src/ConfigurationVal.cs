/*
 * Declares an empty generic class over T that has no members.
 */
using System;
using Object = UnityEngine.Object;

public class ConfigurationVal<T>
{
}
