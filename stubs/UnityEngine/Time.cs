// Stand-in for UnityEngine.Time (Unity engine API): frame and fixed-step clocks, advanced by EngineLoop.
using System.Diagnostics;

namespace UnityEngine
{
    /// <summary>
    /// time and deltaTime read the fixed-step values while _inFixedTimeStep is set. ResetAll does
    /// not restart realtimeSinceStartup, whose stopwatch runs from the first use of Time.
    /// </summary>
    public static class Time
    {
        static readonly Stopwatch _clock = Stopwatch.StartNew();
        internal static float _deltaTime, _fixedDeltaTime = 0.02f;
        internal static float _time, _fixedTime;
        internal static bool _inFixedTimeStep;
        internal static int _frameCount;
        static float _timeScale = 1f;

        public static float time { get { return _inFixedTimeStep ? _fixedTime : _time; } }
        public static float deltaTime { get { return _inFixedTimeStep ? _fixedDeltaTime : _deltaTime; } }
        public static float fixedDeltaTime { get { return _fixedDeltaTime; } set { _fixedDeltaTime = value <= 0f ? 0.0001f : value; } }
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static float timeScale { get { return _timeScale; } set { _timeScale = value < 0f ? 0f : value; } }
        public static float realtimeSinceStartup { get { return (float)_clock.Elapsed.TotalSeconds; } }

        internal static void ResetAll()
        {
            _deltaTime = _time = _fixedTime = 0f;
            _fixedDeltaTime = 0.02f; _timeScale = 1f; _frameCount = 0; _inFixedTimeStep = false;
            maximumDeltaTime = 1f / 3f;
        }
    }
}
