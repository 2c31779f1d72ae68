using System;
using UnityEngine;


/// <summary>
/// Has the configuration a ballistics projectile - the game object that traverses
/// the world after a shot is fired - and parameters of how it behaves on impact,
/// along with raycast settings to shoot with on the ground.
/// </summary>
[SDKScript]
[HurtDBPublish]
[CreateAssetMenu(fileName = "ProjectileConfig", menuName = "Items/Projectile")]
public class ProjectileConfiguration : ScriptableObject
{
    /// <summary>
    /// Spawned for the firing player.
    /// </summary>
    public GameObject OwnerPrefab;
    /// <summary>
    /// Controlled by the server - this is a lighter weight object
    /// that contains a BulletPhysics and a ProjectileImpactBehavior that
    /// controll it's movement. Killing it on impact.
    /// </summary>
    public GameObject ProxyPrefab;

    /// <summary>
    /// This object is what is spawned on the server and does the work to determine
    /// connection to the world and entites.
    /// </summary>
    public GameObject ServerPrefab;

    public ImpactConfigurationStack ImpactBehaviors;

    public RaycastSettings RaycastSettings = new RaycastSettings();

}

[Serializable]
[SDKScript(Full = true)]
public class RaycastSettings
{
    public bool UseCapsule = false;
    public bool CastAgainstHitboxes = false;
    /// <summary>
    /// A capsule radius used only when UseCapsule is set.
    /// </summary>
    public float Radius = .3f;
    public Vector3 Point1 = Vector3.zero;
    public Vector3 Point2 = Vector3.zero;
    public bool ForceFirstPerson = true;
}
