using UnityEngine;
using uLink;

/// <summary>
/// Rocket moved by hand along its forward axis with speed from a curve; only the server tests hits.
/// </summary>
public class BasicRocket : HurtMonoBehavior {
    public AnimationCurve VelocityOverTime;	// AnimationCurve representing velocity over a set amount of time
    private ExplosiveDynamicServer _explosive;	// Reference to the explosive object when we explode
    private float _launchTime; // Time instance (delta) on when the rocket was launched
    public GameObject IgnoreHitsAgainst;	// Hits account for the spawning entity to not trigger an event
    public Transform Visual;
    public ImpulseSoundConfigGroup LaunchSound;
    private bool _hasExploded;
    private float _destroyTime;
    
    public void Awake() {
        _explosive = GetComponent<ExplosiveDynamicServer>();
    }

    public void OnNetInstantiate() {
        _launchTime = Time.time;
        // Reset on every spawn, so the spawner must set it after instantiating for self-hits to be
        // ignored.
        IgnoreHitsAgainst = null;
        _hasExploded = false;
        if(Visual != null) {
            Visual.gameObject.SetActive(true);
        }
        _destroyTime = -1;
        if(uLink.Network.isClient) {
            Singleton<AudioManager>.Instance.Play(LaunchSound, transform.position, false, transform, -1f);
        }
    }

    public void Update() {
        // Clients stop moving once HideVisual has placed the rocket at its final point.
        if(uLink.Network.isClient && _hasExploded) {
            return;
        }
        // After exploding, the server keeps the object alive until _destroyTime so the trail can
        // fade, then destroys it.
        if(uLink.Network.isServer && _destroyTime > 0f) { //Server-side delay for destroying rocket 
            if(_destroyTime > Time.time) {
                return;
            }
            Singleton<HNetworkManager>.Instance.NetDestroy(networkView);
            return;
        }

        // Curve value is speed in m/s at the time since launch; e.g. 50 m/s over a 0.0167 s frame
        // covers about 0.83 m.
        var delta = VelocityOverTime.Evaluate(Time.time - _launchTime); // m/s
        var distance = delta * Time.deltaTime; // m
        RaycastHit hit;
        Vector3 transformForward = transform.rotation*Vector3.forward;
        // The ray spans only this frame's travel, so hits are found before the rocket passes
        // through thin geometry.
        if(uLink.Network.isServer && Physics.Raycast(transform.position, transformForward, out hit, distance, LayerMaskManager.WeaponHitServer)) { //50 m / s * 0.01667 s = 0.8335 m - time for 1 frame that would happen if move by velocity
            var hitTransform = hit.transform;
            // Walks up the hit's parent chain so a hit on any child of IgnoreHitsAgainst is
            // skipped.
            do {//Check if we didnt hit IgnoreHitsAgainst gameobject
                if(hitTransform.gameObject == IgnoreHitsAgainst) {
                    transform.position += transform.rotation*Vector3.forward * distance;
                    return;
                }

                hitTransform = hitTransform.parent;
            } while(hitTransform != null);
            
            // Stops 0.5 m short of the surface so the explosion is placed in front of it.
            var newPos = transform.position + (transformForward * (hit.distance - 0.5f));
            transform.position = newPos;
            _explosive.ExplodeNoDestroy();
            UnreliableRPC("HideVisual", uLink.RPCMode.Others, newPos);            
            _destroyTime = Time.time + 5; //rocket should be removed after 5 seconds, because last particle of trail will be deleted 
        } else {
            transform.position += transformForward * distance;
        }
    }
    
    [RPC]
    public void HideVisual(Vector3 finalPosition) {
        Visual.gameObject.SetActive(false);
        transform.position = finalPosition; //updates final position if it didn't match with server
        _hasExploded = true;
    }
}
