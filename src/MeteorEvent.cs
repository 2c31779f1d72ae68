/*
 * Drives a single meteor strike at this object's position. After OnNetInstantiate registers for a
 * late-update callback, the server registers the map marker and spawns a meteor at a randomized
 * distance along a jittered approach direction, moving it toward the target. Update waits for the
 * computed impact time, then TriggerImpact spawns a resource node and a networked explosion, and
 * DelayDestroy removes everything two seconds later. Clients receive the timing and direction by
 * RPC, move their copy of the meteor, and schedule a whoosh sound to end at impact.
 */
using System;
using UnityEngine;
using uLink;

public class MeteorEvent : HurtMonoBehavior, ILateUpdateCallback {
    public GameObject MeteorEventObject;
    public Vector3 ApproachVector = new Vector3(1f, -1f, 0f);
    public GameObject Explosion;
    public float ApproachDistance = 5000f;
    public SpawnObjectBuilder ResourceNode;
    public float Speed;
    public Vector3 AngleVariance = new Vector3(20f, 20f, 20f);
    private GameObject _meteorInstance;
    /// <summary>
    /// On the server this is a duration measured from _startTime; on clients SetImpactTime stores
    /// an absolute time instead.
    /// </summary>
    private float _timeToImpact;
    private float _startTime;
    public float StrikeDelayOffset = 10f;
    private bool _hasImpacted;
    private Vector3 _actualApproachVector;
    public ImpulseSoundConfig WhooshSound;
    [HideInInspector]
    public SpawnObjectBuilder OverrideResourceNode;
	public ExplosionConfiguration ExplosionConfiguration;
	public MapMarkerData MapMarker;

	public void OnNetInstantiate() {
        this.OverrideResourceNode = null;
        this._hasImpacted = false;
        Singleton<LoadBalancer>.Instance.RegisterForLateUpdate(this);
    }

    public void FireLateUpdate() {
        this.SpawnMeteor();
    }

    private void SpawnMeteor() {
        if(!uLink.Network.isServer || this.MeteorEventObject == null) {
            return;
        }

		MapMarker.Position = transform.position;
		Singleton<MapManagerServer>.Instance.RegisterMarker(MapMarker);

		NetworkInstantiateConfig meteorNetConfig = this.MeteorEventObject.GetComponent<NetworkInstantiateConfig>();
        if(meteorNetConfig == null) {
            return;
        }
        this.ApproachVector.Normalize();
        // Each Euler angle is jittered by up to half of AngleVariance either way; a variance of 20
        // gives about ±10 degrees.
        this._actualApproachVector = Quaternion.Euler(this.AngleVariance.x * (UnityEngine.Random.value-0.5f), this.AngleVariance.y * (UnityEngine.Random.value-0.5f), this.AngleVariance.z * (UnityEngine.Random.value-0.5f)) * this.ApproachVector;
        // Adds a random 0 to 1000 m to the start distance.
        float startDistance = this.ApproachDistance + (UnityEngine.Random.value * 1000f);
        Vector3 position = this.transform.position + (-this._actualApproachVector * startDistance);
	    Quaternion rotation = Quaternion.LookRotation(this._actualApproachVector);
	    this._meteorInstance = Singleton<HNetworkManager>.Instance.NetInstantiate(meteorNetConfig, position, rotation, 0, 65535);
	    ConstantMover mover = this._meteorInstance.GetOrAddComponent<ConstantMover>();
        mover.Velocity = this._actualApproachVector * this.Speed;
        // Impact comes StrikeDelayOffset metres' worth of travel after arrival; 5500 m plus 10 at
        // Speed 500 gives 11.02 s.
        this._timeToImpact = (startDistance + this.StrikeDelayOffset) / this.Speed;
        this._startTime = Time.time;
        RPC("SetImpactTime", uLink.RPCMode.Others, this._timeToImpact, this._actualApproachVector, this._meteorInstance.HNetworkView().viewID);
    }

    public void Update() {
        if(!uLink.Network.isServer || this._hasImpacted) {
            return;
        }

        if(this._startTime + this._timeToImpact < Time.time) {
            this._hasImpacted = true;
            // The meteor and this event outlive the impact by 2 s before DelayDestroy removes them
            // and the marker.
            Invoke("DelayDestroy", 2f);
            this.TriggerImpact();
        }
    }

    public void DelayDestroy() {
        if(this._meteorInstance != null) {
            Singleton<HNetworkManager>.Instance.NetDestroy(this._meteorInstance.HNetworkView());
        }
        Singleton<MapManagerServer>.Instance.DeregisterMarker(MapMarker);
        Singleton<HNetworkManager>.Instance.NetDestroy(networkView);
        this._meteorInstance = null;
    }

    private void TriggerImpact() {
        EntityStats entityStats = null;

        // A node supplied by the shower takes precedence over the default.
        SpawnObjectBuilder node = this.OverrideResourceNode ?? this.ResourceNode;
        if(node != null) {

            var nodeObject = node.Spawn(transform.position, Quaternion.identity, 1);
            if(nodeObject == null) {
                // A failed node spawn returns before the explosion code, so no explosion is
                // created either.
                return;
            }

            entityStats = nodeObject.GetComponent<EntityStats>();
            MapMarkerObject mapMarkerObject = nodeObject.GetComponent<MapMarkerObject>();
            if(mapMarkerObject != null) {
                // Marker scale is a diameter, twice the explosion radius.
                mapMarkerObject.Data.Scale = (Vector3.one * this.ExplosionConfiguration.ExplosionRadius) * 2f;
                mapMarkerObject.InvalidateInfrequent();
            }

            DistanceFalloffEffectorZone falloffZone = nodeObject.GetComponent<DistanceFalloffEffectorZone>();
            if(falloffZone != null) {
                falloffZone.Range = this.ExplosionConfiguration.ExplosionRadius;
            }
        }

        if(this.Explosion != null) {
            NetworkInstantiateConfig explosionNetConfig = this.Explosion.GetComponent<NetworkInstantiateConfig>();
            if(explosionNetConfig != null) {
                GameObject effectInstance = Singleton<HNetworkManager>.Instance.NetInstantiate(explosionNetConfig, this.transform.position, Quaternion.identity, 0, 65535);
                ExplosionServer explosionServer = effectInstance.GetComponent<ExplosionServer>();
                if(explosionServer != null) {
                    explosionServer.SetData(ExplosionConfiguration);
                    if(entityStats != null) {
                        // The node just spawned is excluded from its own explosion.
                        explosionServer.AddIgnoredEntity(entityStats);
                    }
                    explosionServer.Explode();
                }                         
            }
        }
    }

    public void SetRadius(float MeteorDangerRadius)
    {
        ExplosionConfiguration.ExplosionRadius = MeteorDangerRadius;
        MapMarker.Scale = (Vector3.one * ExplosionConfiguration.ExplosionRadius) * 2f;
        // Only a marker already on the network needs invalidating.
        if(MapMarker.NetworkObject != null)
            MapMarker.NetworkObject.InvalidateInfrequent();
		
    }

    [RPC]
    public void SetImpactTime(float impactTimeDelta, Vector3 travelVector, HNetworkViewID viewId) {
        if(uLink.Network.isServer) {
            return;
        }

        var meteorView = Singleton<HNetworkManager>.Instance.FindView(viewId);
        if(meteorView == null) {
            Debug.Log("Meteor not found for client impact");
            return;
        }

        _meteorInstance = meteorView.gameObject;
        // Clients pad the delay by 0.5 s and store an absolute impact time.
        impactTimeDelta += 0.5f;
        _timeToImpact = Time.time + impactTimeDelta;
        ConstantMover mover = _meteorInstance.GetOrAddComponent<ConstantMover>();
        mover.Velocity = travelVector * Speed;
        // Runs DelayQueue 6 s before the padded impact; a delta of 11.02 s becomes 11.52 s, so it
        // runs after 5.52 s.
        Invoke("DelayQueue", impactTimeDelta - 6f);
    }

    public void DelayQueue() {
        if(WhooshSound != null) {
            float delaySeconds = this._timeToImpact - Time.time;
            // Schedules the sound to end at the stored impact time, then makes it follow the
            // meteor.
            AudioSourceSession audioSourceSession = Singleton<AudioManager>.Instance.PlayScheduledByEndTime(WhooshSound, Vector3.zero, delaySeconds, -1f);
            audioSourceSession.Tracker.StartTracking(_meteorInstance.transform);
        }
    }
}
