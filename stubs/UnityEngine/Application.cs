// Stand-in for UnityEngine.Application and RuntimePlatform (Unity engine API): paths, platform facts, log events and the quit request.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        internal static volatile bool _quitRequested;
        static readonly Dictionary<LogType, StackTraceLogType> _stackTraceTypes = new Dictionary<LogType, StackTraceLogType>();

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;

        // Tests: handlers of a previous run's (destroyed) scene would otherwise keep receiving every log line.
        internal static void ResetLogListeners() { logMessageReceived = null; logMessageReceivedThreaded = null; }

        internal static bool HasLogListeners { get { return logMessageReceived != null || logMessageReceivedThreaded != null; } }

        // As in the engine, a message logged from inside a log handler is printed but raises no handler again.
        [ThreadStatic] static bool _inLogHandler;
        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            if (_inLogHandler) return;
            _inLogHandler = true;
            try {
                logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
                logMessageReceived?.Invoke(condition, stackTrace, type);
            } catch (Exception e) {
                Console.Error.WriteLine("Exception in log handler: " + e);
            } finally { _inLogHandler = false; }
        }

        // As an engine's folders always exist, they are made where they are missing.
        public static string dataPath { get { return Folder("Data"); } }
        public static string persistentDataPath { get { return Folder("PersistentData"); } }

        static string Folder(string name)
        {
            string p = Path.Combine(Directory.GetCurrentDirectory(), name);
            Directory.CreateDirectory(p);
            return p;
        }

        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static int targetFrameRate { get; set; } = -1;

        // Licence check: the stand-in answers false; only tests may set it.
        public static bool genuine { get; internal set; }

        public static void Quit() { _quitRequested = true; }
        internal static void RaiseQuitting() { quitting?.Invoke(); }
        public static void CaptureScreenshot(string filename) { }

        public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType) { _stackTraceTypes[logType] = stackTraceType; }
        public static StackTraceLogType GetStackTraceLogType(LogType logType)
        {
            StackTraceLogType t;
            return _stackTraceTypes.TryGetValue(logType, out t) ? t : StackTraceLogType.ScriptOnly;
        }
    }
}
