/*
 * Ranged creature attack that runs on both the server and the clients. On the server, PreAttack
 * picks a target point by leading the target at a speed that is sometimes reduced and adding
 * random spread, builds a hash, and sends both to the other peers with the PP RPC. AttackServer
 * then fires a pooled server projectile, and AttackClient fires a proxy projectile registered
 * under the same hash. Both aim at the locked target through CalculateShotVelocity. Each fire
 * resets the hash to zero, so one PreAttack allows one shot on each side.
 */
using System.Collections.Generic;
using uLink;
using UnityEngine;
using UnityEngine.Audio;
using RPP = uLink.RPCMode;

public class RangedCreatureAttackBehavior : NetworkEntityComponentBase, ICreatureAttackBehavior
{


    public float InaccuracyRange = 5.0f;


    public Vector3 LaunchPosition;
    public float TargetYOffset;

    private Transform _transform;

    public float XVelocityTarget = 6f;

    public ProjectileConfiguration ProjectileSettings;
    public AudioMixerGroup MixerChannel;
    private int _projectileHash = 0;
    private Vector3 _lockedTarget;
    private NetworkEntityManagerBase _entityManager;
    private float _cachedGravity;

    public void Awake()
    {
        _transform = transform;
        _entityManager = GetComponent<NetworkEntityManagerBase>();

        // The default of 25 is replaced by the negated Y of the server prefab's
        // BulletProjectilePhysics gravity, so the aim uses that projectile's fall rate.
        _cachedGravity = 25f;
        if (ProjectileSettings != null && ProjectileSettings.ServerPrefab != null)
        {
            var bullet = ProjectileSettings.ServerPrefab.GetComponent<BulletProjectilePhysics>();
            if (bullet != null)
            {
                _cachedGravity = -bullet.GravityVector.y;
            }
        }
    }

    public void OnDead()
    {

    }

    #region ICreatureAttacker

    public List<IEntityEffect> EntityEffects
    {
        get;
        set;
    }

    public bool AttackServer(Vector3 target, Vector3 targetVelocity)
    {
        // A zero hash means there has been no PreAttack or PP since the last shot, so nothing is
        // fired. This method returns false on every path.
        if (this._projectileHash == 0)
        {
            Debug.Log("No projectile hash on animal fire");
            return false;
        }

        // The launch offset is scaled by the X component of the lossy scale only, then rotated
        // into world space.
        var launchPosition = LaunchPosition * _transform.lossyScale.x;
        var worldPosition = _transform.position + (_transform.rotation * launchPosition);
		var firingSolution = CalculateShotVelocity(worldPosition, this._lockedTarget);
        this.FireProjectileServer(worldPosition, firingSolution);
        return false;
    }

    public void AttackClient(Vector3 target, Vector3 targetVelocity, bool doAnimation = true)
    {
        if (this._projectileHash == 0)
        {
            Debug.Log("No projectile hash on animal fire");
            return;
        }

        var launchPosition = LaunchPosition * _transform.lossyScale.x;
        var worldPosition = _transform.position + (_transform.rotation * launchPosition);

        
        var firingSolution = CalculateShotVelocity(worldPosition, this._lockedTarget);
        this.FireProjectileProxy(worldPosition, firingSolution);
    }

    public void PreAttack(Vector3 target, Vector3 targetVelocity)
    {
        if (uLink.Network.isServer)
        {
            // Random.value is above 0.5 about half the time, and then the lead speed is scaled to
            // between 50% and 80% of XVelocityTarget.
            var isBad = Random.value > 0.5f;


            var launchPosition = LaunchPosition * _transform.lossyScale.x;
            var worldPosition = _transform.position + (_transform.rotation * launchPosition);
            // The aim point is the target plus the intercept offset, plus a spread built from
            // Random.insideUnitCircle scaled by InaccuracyRange and passed through
            // VectorExtensions.x0z.
            _lockedTarget = target + Mathfx.CalculateInterceptCourse(target, targetVelocity, worldPosition, this.XVelocityTarget * (isBad == false ? 1f : Random.Range(0.5f, 0.8f)), 10.0f) + VectorExtensions.x0z(Random.insideUnitCircle * this.InaccuracyRange, 0);

            // The hash is built from the time counted in twentieths of a second, the view id and
            // zero.
            this._projectileHash = AntilagHintManager.CalculateHash((int)(Time.time * 20f), this.networkView.viewID.Id, 0);


            // This is sent to the other peers only; the server keeps its own copy in these fields.
            this.RPC("PP", RPP.Others, this._projectileHash, this._lockedTarget);
        }
       
    }

    #endregion

	#region SpawnProjectile

	private SimpleProjectileManagerProxy FireProjectileProxy(Vector3 firePosition, Vector3 velocity)
	{
        var newProjectile = Singleton<GameObjectPool>.Instance.GetPooledObject(ProjectileSettings.ProxyPrefab);
		var projectileManager = newProjectile.GetComponent<SimpleProjectileManagerProxy>();
        projectileManager.Reset();
        
		projectileManager.Physics.ProjectileConfiguration = this.ProjectileSettings;

		projectileManager.ImpactBehaviors = ProjectileSettings.ImpactBehaviors;
		projectileManager.Launch(firePosition, Quaternion.LookRotation(velocity.normalized), velocity, this._entityManager, this._projectileHash);
		
        // The proxy is registered under the same hash that FireProjectileServer passes to the
        // server projectile's Launch.
        Singleton<BallisticsManagerBase>.Instance.Client().RegisterProxyProjectile(projectileManager, this._projectileHash);
		
		this._projectileHash = 0;

		return projectileManager;
	}

	private ServerDrivenProjectileManagerServer FireProjectileServer(Vector3 firePosition, Vector3 velocity)
	{
        var newProjectile = Singleton<GameObjectPool>.Instance.GetPooledObject(ProjectileSettings.ServerPrefab);
		var projectileManager = newProjectile.GetComponent<ServerDrivenProjectileManagerServer>();
        projectileManager.Reset();
        
        projectileManager.Effects = EntityEffects;
		projectileManager.ImpactBehaviors = ProjectileSettings.ImpactBehaviors;

		projectileManager.Physics.ProjectileConfiguration = ProjectileSettings;
		projectileManager.ExpireProxyProjectile = true;

        projectileManager.Launch(firePosition, Quaternion.LookRotation(velocity.normalized), velocity, networkView, 0, this._projectileHash);

		this._projectileHash = 0;

        return projectileManager;
	}
	#endregion

	public void BeginConstantAttack()
	{
        
	}

	public bool EndConstantAttack()
	{
        return false;
	}

    public void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(this.transform.position + (this.transform.rotation * this.LaunchPosition), 0.3f);
    }

    [uLink.RPC]
    public void PP(int hash, Vector3 lockedTarget)
    {
        // The server ignores this message, because its values come from PreAttack.
        if (uLink.Network.isServer)
        {
            return;
        }

        this._lockedTarget = lockedTarget;
        this._projectileHash = hash;
    }


    /// <summary>
    /// xTime is the horizontal distance over XVelocityTarget; yVelocity then lands the shot on
    /// target under gravity. Example: 12 m level at speed 6 gives xTime 2 s and, with gravity 25,
    /// an upward speed of 25.
    /// </summary>
    public Vector3 CalculateShotVelocity(Vector3 source, Vector3 target)
    {
        // TargetYOffset raises the aim point above the locked target.
        target += Vector3.up * this.TargetYOffset;
        var difference = target - source;
        var diffMag = difference.Flatten().magnitude;
        var xTime = diffMag / this.XVelocityTarget;
        // This always equals XVelocityTarget, because xTime was derived from the same distance.
        var zVelocity = diffMag / xTime;
        var gravity = this._cachedGravity;
        // This solves target.y = source.y + yVelocity·t − ½·g·t² for yVelocity, with t = xTime.
        var yVelocity = (target.y + (0.5f * gravity * xTime * xTime) - source.y) / xTime;
        // The forward and upward speeds are set in a frame that faces the flat direction to the
        // target, then rotated into world space.
        return Quaternion.LookRotation(new Vector3(target.x - source.x, 0f, target.z - source.z)) * new Vector3(0f, yVelocity, zVelocity);
    }
}
