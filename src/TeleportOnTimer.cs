using System.Collections.Generic;
using UnityEngine;
#pragma warning disable CS0067


// Teleport on a predetermined interval to random scene location markers with an assigned key

public class TeleportOnTimer : SlowUpdater {
    // Each scene location marker has a player facing key. You can make locations 'groups' by making all markers with the key
    // e.g. "Misc" and reference marker
    public KeyObject LocationMarkerFilter;

    private List<GameObject> _locationBuffer = new List<GameObject>();
	private float _lastTeleportTime;
    
    // How many seconds to wait before teleport uses at least this many seconds. Teleport can and probably will be longer
    public float IntervalSeconds = 600f;

    public override void OnNetInstantiate() {
        base.OnNetInstantiate();

        // Markers are gathered once at spawn; markers created later are not included.
        var locationMarkers = RefTrackedBehavior<SceneLocationMarker>.GetEnumerator();

        _locationBuffer.Clear();
        while (locationMarkers.MoveNext()) {
            var sceneLocationMarker = locationMarkers.Current.Value;
			if (sceneLocationMarker.GroupKey != LocationMarkerFilter)
			{
				continue;
            } else
            {
                _locationBuffer.Add(sceneLocationMarker.gameObject);
            }
        }
    }

    public override float SlowUpdate(float tickSizes) {
		// The check runs only every 3 seconds, so teleports come up to about 3 seconds after the
		// interval ends.
		if(Time.time - _lastTeleportTime > IntervalSeconds)
		{
			Teleport();
		}

        // Asks to be updated again in 3 seconds.
        return 3f;
    }

    private void Teleport() {
        // With no matching markers the buffer is empty and picking a random one has nothing to
        // choose from.
        var bufferResult = _locationBuffer.Random();

        transform.position = bufferResult.transform.position;
        transform.rotation = bufferResult.transform.rotation;
        
		// The interval counts from this teleport, not from the previous scheduled time.
		_lastTeleportTime = Time.time;

        // This would only be here for debugging
       Singleton<ChatManagerServer>.Instance.SendChatMessage(new ServerChatMessage("Teleporting " + gameObject.name, Color.cyan, true));
    }
}
