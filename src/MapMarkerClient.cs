/*
 * Keeps a client-only map marker in step with its GameObject. Enable, disable and Invalidate each
 * schedule a LoadBalancer late update, which copies position plus a random x/z offset and the
 * rotation into Data. It then registers or deregisters the marker with MapManagerClient according
 * to whether the object is active in the hierarchy. _isRegistered keeps register and deregister
 * calls paired.
 */
using UnityEngine;
using Network = uLink.Network;

[SDKScript(Full = true)]

public class MapMarkerClient:HurtMonoBehavior,ILateUpdateCallback {

	public MapMarkerData Data = new MapMarkerData();
	public Vector2 RandomVariance = Vector3.zero;

	bool _isRegistered = false;

	Vector3 _calculatedVariance = Vector3.zero;

	void OnNetInstantiate() {
		Data.ExpireTime = -1;
		_isRegistered = false;
		if (Network.isServer) {
			// The server removes this component, so this marker type is shown only on clients.
			Destroy(this);
		}
		RecalculateRandomness();
	}

	void OnEnable() {
		RecalculateRandomness();
		Invalidate();
	}

	void OnDisable() {
		if (!Singleton<GameManager>.HasInstance()) { return; }
		Invalidate();
	}

	public void Invalidate() {
		Singleton<LoadBalancer>.Instance.RegisterForLateUpdate(this);
	}

	public void RecalculateRandomness() {
		var variance = Random.insideUnitCircle;
		_calculatedVariance = new Vector3(RandomVariance.x * variance.x, 0f, RandomVariance.y * variance.y);
	}

	public void FireLateUpdate() {
		// Variance is applied in x and z, the axes the map shows.
		Data.Position = transform.position + _calculatedVariance;
		Data.Rotation = transform.rotation.eulerAngles;
		
		if (!gameObject.activeInHierarchy ) {
			TryUnregister();
		}
		if (gameObject.activeInHierarchy) {
			TryRegister();
		}
	}

	void OnDestroy() {
		TryUnregister();
	}

	void OnNetDestroy() {
		TryUnregister();
	}

	public void TryUnregister() {
		if (_isRegistered) {
			Singleton<MapManagerClient>.Instance.DeregisterClientsideMarker(Data);
			_isRegistered = false;
		}
	}

	public void TryRegister() {
		if (!_isRegistered) {
			Singleton<MapManagerClient>.Instance.RegisterClientsideMarker(Data);
			_isRegistered = true;
		}
	}
}
