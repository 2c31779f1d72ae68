/*
 * Runs a meteor shower on the server. It lays out MeteorCount drop points in a circle of
 * DropRadius, clears a random safe spot among them, shuffles the points and announces the shower.
 * Update then spawns one MeteorEvent per interval of ShowerDuration / MeteorCount, each on the
 * ground below a point taken from the end of the list. Once the list is empty, the shower destroys
 * itself.
 */
using System.Collections.Generic;
using Candlelight;
using UnityEngine;
using uLink;

public class MeteorShowerEvent : HurtMonoBehavior {
    [LocalizationKey] public string NameKey;
    public int MeteorCount = 20;
    public GameObject MeteorEventObject;
    private float _startTime;
    private float _nextDrop;
    public float ShowerDuration = 30f;
    public float DropRadius = 300f;
    public float MeteorDangerRadius = 20f;
    public float SafeZoneSize = 30;
    public SpawnObjectBuilder ResourceNodeOverride;
    public Color MapMarkerColorOverride;
    private List<Vector3> _dropPoints = new List<Vector3>();

	public void OnNetInstantiate() {
        if(!uLink.Network.isServer) {
            return;
        }
        _dropPoints.Clear();
        _startTime = Time.time;
        _nextDrop = _startTime;
        _dropPoints.AddRange(Singleton<BallisticsManagerBase>.Instance.GetScatterPattern(EProjectileScatterPattern.DistrubtedCircle, this.MeteorCount));
        for(int i = 0; i < this._dropPoints.Count; i++) {
            var oldMeteorDropPoint = this._dropPoints[i];
            // Scatter points are used as 2D offsets, with x and y becoming world x and z, scaled
            // by DropRadius.
            this._dropPoints[i] = transform.position + new Vector3(oldMeteorDropPoint.x, 0f, oldMeteorDropPoint.y) * this.DropRadius;
        }

        var dangerRadiusPlusSafeZone = this.MeteorDangerRadius + this.SafeZoneSize;
        var tempDistanceBuffer = dangerRadiusPlusSafeZone * dangerRadiusPlusSafeZone;
        // Random safe spot within 70% of DropRadius of the centre.
        var shekkpoint = (transform.position + (VectorExtensions.x0z(UnityEngine.Random.insideUnitCircle) * this.DropRadius * 0.7f));
        for(int i = 0; i < this._dropPoints.Count; i++) {
            var oldDroppoint = this._dropPoints[i];
            if(Vector3.SqrMagnitude(oldDroppoint - shekkpoint) > tempDistanceBuffer) {
                continue;
            }

            var directionNormal = shekkpoint - oldDroppoint;
            var distanceOutsideCloud = directionNormal.magnitude;
            directionNormal /= distanceOutsideCloud;
            // Moves a point lying closer than the danger radius plus the safe zone directly away
            // from the spot, to exactly that distance; with 20 + 30 = 50, a point 20 m away is
            // pushed 30 m further out.
            this._dropPoints[i] = oldDroppoint + (directionNormal * (distanceOutsideCloud - dangerRadiusPlusSafeZone));
        }

        this._dropPoints.Shuffle();
        var nameToUse = !string.IsNullOrEmpty(NameKey) ? NameKey : gameObject.name.Replace("(Clone)", string.Empty);
        object startResult = Oxide.Core.Interface.CallHook("OnMeteorShowerBroadcast", this, nameToUse);
        // A non-null hook result only suppresses the chat announcement; the drop points are
        // already set and the shower still runs.
        if(startResult != null) {
            return;
        }

        Singleton<ChatManagerServer>.Instance.SendChatMessage(new LocalizedChatMessage(new Color(0.9f, 0.4f, 0.0f), "UI/Chat/MeteorShowerStartedFormat", nameToUse));
    }

    private void SpawnMeteor() {
        NetworkInstantiateConfig meteorNetConfig = this.MeteorEventObject.GetComponent<NetworkInstantiateConfig>();
        if(meteorNetConfig == null || this._dropPoints.Count == 0) {
            return;
        }
        var dropPoint = this._dropPoints[this._dropPoints.Count - 1] + UnityEngine.Vector3.up * 1000.0f;
        // The point is removed even if the raycast below misses, so a miss means one fewer meteor.
        this._dropPoints.RemoveAt(this._dropPoints.Count - 1);
        RaycastHit hit;
        if(!Physics.Raycast(dropPoint, Vector3.down, out hit, 2000f, LayerMaskManager.TerrainAndConstructions)) {
            UnityEngine.Debug.Log("No terrain at " + dropPoint);
            return;
        }

        dropPoint = hit.point;
        var target = Singleton<HNetworkManager>.Instance.NetInstantiate(meteorNetConfig, dropPoint, Quaternion.identity, 0, 65535);
        var meteorEvent = target.GetComponent<MeteorEvent>();
        if(meteorEvent != null) {
            meteorEvent.SetRadius(MeteorDangerRadius);
            // Configures the new meteor's danger radius, marker colour and replacement resource
            // node, which its impact later uses.
            meteorEvent.MapMarker.Color = this.MapMarkerColorOverride;
            meteorEvent.OverrideResourceNode = this.ResourceNodeOverride;
        }
    }

    public void Update() {
        if(!uLink.Network.isServer) {
            return;
        }

        var now = Time.time;

        while(_nextDrop < now) {
            if(_dropPoints.Count == 0) {
                // Destruction happens on the first due drop after the list runs out.
                Singleton<HNetworkManager>.Instance.NetDestroy(networkView);
                return;
            }

            this.SpawnMeteor();
            // The loop catches up after long frames: 30 s over 20 meteors gives a 1.5 s interval,
            // so a 4 s stall can spawn two or three meteors in one Update.
            this._nextDrop += this.ShowerDuration / this.MeteorCount;
        }
    }
}
