/*
 * Serializable wrapper holding the single IEntityEffect that a zone applies.
 */
using System;
using ParadoxNotion.Design;
using UnityEngine;

[SDKScript]
[Serializable]
public class EffectZoneConfiguration {
    [AllowDerived]
    public IEntityEffect Effect;
}
