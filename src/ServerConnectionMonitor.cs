/*
 * While the client is playing, shows a notice with the seconds since the server's packets-received
 * count last changed, once that time exceeds 5 seconds.
 */
using UnityEngine;
using uLink;
using UnityEngine.UI;

public class ServerConnectionMonitor : SlowUpdater
{
    public GameObject NotificationPanel;
    public Text TimeText;

    private long _lastCount;
    private float _lastChangeTime;
    
    public override float SlowUpdate(float tickSizes)
    {
        if (Singleton<GameManager>.Instance.GameState == EGameState.ClientPlaying)
        {
            long current = uLink.Network.GetStatistics(uLink.NetworkPlayer.server).packetsReceived;
            if (this._lastCount != current)
            {
                _lastChangeTime = Time.time;
            }

            // A last change at 100 s and this call at 108 s gives 8, so the panel shows "8";
            // "####" rounds to whole seconds.
            float diff = Time.time - this._lastChangeTime;
            if (diff > 5)
            {
                this.NotificationPanel.SetActive(true);
                this.TimeText.text = diff.ToString("####");
            }
            else
            {
                this.NotificationPanel.SetActive(false);
            }

            this._lastCount = current;
        }
        else
        {
            this.NotificationPanel.SetActive(false);
        }
        return 5f;
    }
}
