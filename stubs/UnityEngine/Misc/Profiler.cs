// Stand-in for UnityEngine.Profiling.Profiler (Unity engine API): switches kept, nothing recorded.
namespace UnityEngine.Profiling
{
	public static class Profiler
	{
		public static bool enabled { get; set; }
		public static bool enableBinaryLog { get; set; }
		public static string logFile { get; set; } = "";
		public static long GetRuntimeMemorySizeLong(Object o) { return 0; }
	}
}
