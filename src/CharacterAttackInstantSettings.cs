/*
 * Asset holding an instant attack's ray length, its local direction (rotated by the fire
 * rotation), its raycast settings and its impact behaviours.
 */
using UnityEngine;

[HurtDBPublish]
[CreateAssetMenu(fileName = "InstantAttackSetting", menuName = "Items/Character Attack Instant")]
[SDKScript(Full = true)]
public class CharacterAttackInstantSettings : ScriptableObject {
    public float Distance;
    public Vector3 Direction;

    public RaycastSettings RaycastSettings = new RaycastSettings();
    public bool SetProgressIndicator;
    public ImpactConfigurationStack ImpactBehaviors;
}
