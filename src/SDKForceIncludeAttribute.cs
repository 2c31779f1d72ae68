/*
 * A clone attribute subclass with no members, which is also applied to
 * AOTCloneAttribute.TypeOverride.
 */
using UnityEngine;

public class SDKForceIncludeAttribute : AOTCloneAttribute
{
}
