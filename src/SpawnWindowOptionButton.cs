/*
 * Drives one spawn option button. OnUpdate, called from outside, first shows the global respawn
 * countdown with the button disabled. Once that has passed, it shows this option's own ready
 * countdown, and enables the button only when both have passed. While the pointer is over the
 * button, each OnUpdate scrolls the map window to the option's position.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using System;

[SDKScript]
public class SpawnWindowOptionButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    private Button Button;
    [SerializeField]
    private Text OptionLabel;
    [SerializeField]
    private Text TimerLabel;

    private double _readyTimer;

    private MapWindow _mapWindow;

    public Vector3 Position { get; private set; }

    private bool _snap;
    
    /// <summary>
    /// Absolute server time, compared against uLink.NetworkTime.serverTime, not a duration.
    /// </summary>
    public void SetReadyTime(double timer)
    {
        _readyTimer = timer;
    }

    public void SetOption(UnityEngine.Events.UnityAction action, string name, Vector3 position)
    {
        // Clearing first stops a reused button from firing the actions of earlier options.
        Button.onClick.RemoveAllListeners();
        Button.onClick.AddListener(action);
        OptionLabel.text = name;
        Position = position;
    }

    public void OnUpdate()
    {
        double serverTime = uLink.NetworkTime.serverTime;
        var respawnTime = PlayerSpawnManagerClient.RespawnTime;
        double time = (respawnTime - serverTime);

        // The respawn countdown takes priority. Example: 4.2 s left shows "5". The early return
        // also skips the hover scroll below.
        if (time > 0)
        {
            TimerLabel.text = Mathf.CeilToInt((float)time).ToString();
            Button.interactable = false;
            TimerLabel.gameObject.SetActive(true);
            return;
        }
        else
        {
            if (_readyTimer > serverTime)
            {
                time = _readyTimer - serverTime;
                int times = (int)System.Math.Ceiling(time);
                // Example: 125 s shows "2:05", while exactly 60 s shows "60s".
                if (times > 60)
                {
                    TimeSpan t = new TimeSpan(0, 0, 0, times);
                    TimerLabel.text = string.Format("{0}:{1:00}", t.Minutes, t.Seconds);
                }
                else
                {
                    TimerLabel.text = string.Format("{0}s", times);
                }
                Button.interactable = false;
            }
            else
            {
                TimerLabel.text = string.Empty;
                Button.interactable = true;
            }
            // The label is hidden whenever there is no countdown text.
            TimerLabel.gameObject.SetActive(!string.IsNullOrEmpty(TimerLabel.text));
        }

        if (_snap)
        {
            // The map window is fetched lazily on the first hover and then cached.
            if (_mapWindow == null)
            {
                _mapWindow = WindowManager.GetWindow<MapWindow>();
            }

            _mapWindow.ScrollToPosition(Position);
        }
    }

    #region IPointerEnterHandler implementation

    public void OnPointerEnter(PointerEventData eventData)
    {
        _snap = true;
    }

    #endregion

    #region IPointerExitHandler implementation

    public void OnPointerExit(PointerEventData eventData)
    {
        _snap = false;
    }

    #endregion

    /// <summary>
    /// Clearing the flag stops a re-enabled button from scrolling the map until the pointer enters
    /// again.
    /// </summary>
    public void OnDisable()
    {
        _snap = false;
    }
}
