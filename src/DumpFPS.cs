/*
 * Measures each frame's length from real time. Every half second it turns the frames collected so
 * far into an average FPS plus the rates of the shortest and longest frames, then resets the
 * window. Single long frames are logged as spikes. In debug mode the figures are shown on screen
 * and passed to the FPS event.
 */
using UnityEngine;

public class DumpFPS : Singleton<DumpFPS>
{
    private float _accum;
    private int _frames;
    public float ThinkSpeed = 0.1f;
    public float ReportSpeed = 1800;
    public float LastMin;
    public float LastMax;
    private readonly float _fpsUpdateInterval = 0.5f;
    private float _lastFps;

    private float _frameMax;
    private float _frameMin;
    private float _lastTime;

    private int _frameCount;

    public bool CountFrames = false;
    public StringEvent FPS;

    public float GetFPS()
    {
        return _lastFps;
    }

    private void Update()
    {
        float realTime = Time.realtimeSinceStartup;
       
		// Real time is used so that Time.timeScale does not change the measurement.
		float delta = realTime - _lastTime;
		_lastTime = realTime;

        _frameMax = Mathf.Max(_frameMax, delta);
        _frameMin = Mathf.Min(_frameMin, delta);

        _accum += delta;
        _frames++;

        if (Singleton<GameManager>.Instance.ServerConfig.MinSpikeDebugTime < delta)
        {
            Debug.LogWarning("Large Frame Spike Detected: " + delta.ToString("0.##"));
        }

        if (_accum > _fpsUpdateInterval)
        {
            // Average over the window; e.g. 30 frames in 0.5 s gives 60 FPS.
            _lastFps = _frames / _accum;
            // LastMin comes from the shortest frame, so it is the higher rate; e.g. a 10 ms frame
            // gives 100.
            LastMin = 1 / _frameMin;
            LastMax = 1 / _frameMax;
            if (InstantDebug.IsDebug)
            {
                DebugHelper.Dump(string.Format("{0:F2} FPS ({1:F2} - {2:F2})", _lastFps, LastMin, LastMax), 0, DebugLoggingLevel.High);
            }
            _accum = 0f;
            _frames = 0;
            // The extremes are reset to opposite limits so that the next frame's delta replaces
            // both.
            _frameMax = float.MinValue;
            _frameMin = float.MaxValue;
        }

        if (CountFrames)
        {
            _frameCount++;
            if (InstantDebug.IsDebug)
            {
                DebugHelper.Dump(_frameCount.ToString(), 136, DebugLoggingLevel.High);
            }
        }

        if (FPS != null && InstantDebug.IsDebug)
        {
            // The last computed average is sent every frame, not only when it changes.
            FPS.Invoke(_lastFps.ToString());
        }
    }
}
