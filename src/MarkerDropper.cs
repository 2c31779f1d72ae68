/*
 * Keeps a ring of NumberOfMarkers copies of the prefab, made in Start and destroyed in OnDestroy.
 * About DropsPerSecondTarget times a second, Update moves the oldest copy to this object's
 * position and rotation and renames it with the current time. This leaves a trail of recent poses.
 */
using System;
using UnityEngine;

public class MarkerDropper : HurtMonoBehavior
{
    public float DropsPerSecondTarget = 24f;
    public GameObject MarkerPrefab;
    public int NumberOfMarkers = 0x30;
    public string NamePrefix = "Marker";
    private GameObject[] _buffer;
    private Transform[] _transBuffer;
    private float _nextDropTime;
    private int _currentIndex;
    private Transform _transform;

    public void Start()
    {
        this._buffer = new GameObject[this.NumberOfMarkers];
        this._transBuffer = new Transform[this.NumberOfMarkers];
        _transform = transform;
        for (int i = 0; i < this.NumberOfMarkers; i++)
        {
            var marker = Instantiate(this.MarkerPrefab);
            this._buffer[i] = marker;
            this._transBuffer[i] = marker.transform;
        }
    }

    public void Update()
    {
        this._nextDropTime -= Time.deltaTime;
        if (this._nextDropTime < 0f)
        {
            // The timer is reset to the full interval rather than carrying over the overshoot, so
            // at low frame rates fewer drops happen than the target. A target of 24 gives about
            // 0.042 s.
            this._nextDropTime = 1f / this.DropsPerSecondTarget;
            this._transBuffer[this._currentIndex].position = _transform.position;
            this._transBuffer[this._currentIndex].rotation = _transform.rotation;
            this._buffer[this._currentIndex].name = this.NamePrefix + "_" + Time.time.ToString("F");
            // The index wraps, so with 48 markers index 47 goes back to 0 and the oldest marker is
            // reused.
            this._currentIndex = (this._currentIndex + 1) % this.NumberOfMarkers;
        }
    }

    public void OnDestroy()
    {
        for (int i = 0; i < this.NumberOfMarkers; i++)
        {
            UnityEngine.Object.Destroy(this._buffer[i]);
        }
    }
}
