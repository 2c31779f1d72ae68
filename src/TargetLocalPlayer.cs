using UnityEngine;

/// <summary>
/// Class for the rendering the crosshair for the player.
/// Attach this to it's own object and use it's own transform in cameras
/// </summary>
public class TargetLocalPlayer : SlowUpdater
{
	public void OnEnable()
    {
        TriggerUpdate();
	}

    public override float SlowUpdate(float tickSizes)
    {
        TriggerUpdate();
        // Runs again every 2 seconds.
        return 2.0f;
    }

    public void TriggerUpdate()
    {
        // A server has no local player to face.
        if(uLink.Network.isServer)
        {
            return;
        }

        var localPlayerTransform = GameManager.Instance.FocusedPlayer;
        if(localPlayerTransform == null)
        {
            return;
        }

        // Turns this object to face the focused player.
        transform.LookAt(localPlayerTransform.transform);
    }
}
