/*
 * Simulates a parachuted crate. On spawn, its drag component acts as the parachute and clients
 * show the parachute model, while the server adds Perlin-noise wind each physics step. Landing is
 * either a real collision or an obstacle found up to 8 m ahead along the fall. It either destroys
 * the object or closes the parachute for all clients, and on the first landing it spawns
 * SpawnOnLanding and passes the result to OnSpawn for subclasses.
 */
using UnityEngine;
using uLink;

public class AirDropMachine : HurtMonoBehavior {
    private Rigidbody _rigidbody;
    public GameObject Parachute;
    protected bool _parachuteOut;
    protected DragVectorForce _drag;
    public bool DestroyOnLanding;
    public SpawnObjectBuilder SpawnOnLanding;
    public BoxCollider CollisionVolume;
    public float TurbulanceForceMultiplier = 1f;
    public float TurbulanceFrequencyMultiplier = 1f;

    public void Awake() {
        this._rigidbody = base.GetComponent<Rigidbody>();
        this._drag = base.GetComponent<DragVectorForce>();
    }

    public void OnNetInstantiate() {
        this._parachuteOut = true;
        if(this._drag != null) {
            this._drag.enabled = true;
        }
        if(!uLink.Network.isServer) {
            this.Parachute.SetActive(true);
        }
    }

    public virtual void OnCollisionEnter(Collision collision) {
        if(!uLink.Network.isServer) {
            return;
        }

        // Captured before the parachute flag is cleared below.
        bool firstLanding = this._parachuteOut;
        if(this.DestroyOnLanding) {
            Singleton<HNetworkManager>.Instance.NetDestroy(networkView);
        } else if(this._parachuteOut) {
            if(this._drag != null) {
                this._drag.enabled = false;
            }
            this._parachuteOut = false;
            // Buffered, so clients that join later also see the parachute hidden.
            RPC("SetParachute", uLink.RPCMode.OthersBuffered, false);
        }

        // Runs only on the first landing contact while the parachute is still out.
        if(firstLanding && this.SpawnOnLanding != null) {
            GameObject spawned = this.SpawnOnLanding.Spawn(base.transform.position, base.transform.rotation, 1);
            if(spawned != null) {
                OnSpawn(spawned);
            }
        }
    }
    
    protected virtual void OnSpawn(GameObject spawnedGameObject) { }
    
    [RPC]
    public void SetParachute(bool isEnabled) {
        this._parachuteOut = false;
        Parachute.SetActive(isEnabled);
    }

    public void FixedUpdate() {
        if(!uLink.Network.isServer || !this._parachuteOut) {
            return;
        }

        // Casts the collision box up to 8 m along the velocity direction; a hit counts as landing,
        // and the landing logic is called with null, which it does not read.
        if(CollisionVolume != null && Physics.BoxCast(CollisionVolume.transform.TransformPoint(CollisionVolume.center), CollisionVolume.size/2f, _rigidbody.velocity.normalized, CollisionVolume.transform.rotation, 8f, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore)) {
            OnCollisionEnter(null);
            return;
        }
        
        var noisePulse = Time.time * TurbulanceFrequencyMultiplier;
        // Each horizontal wind component lies roughly between -0.5 and 0.5 before
        // TurbulanceForceMultiplier; the two noise axes let x and z vary separately.
        var wind = new Vector3(Mathf.PerlinNoise(noisePulse, 0.0f) - 0.5f,
            0.0f,
            Mathf.PerlinNoise(0.0f, noisePulse) - 0.5f);
        _rigidbody.AddForce(wind * TurbulanceForceMultiplier);
    }
}
