// Stand-in for uLink.NetworkTime (uLink networking library): a real clock, seconds since first use; with no remote
// server to sync with, the server time equals the local time.
using System.Diagnostics;

namespace uLink
{
	public static class NetworkTime
	{
		private static readonly Stopwatch _clock = Stopwatch.StartNew();

		public static double localTime => _clock.Elapsed.TotalSeconds;
		public static double serverTime => localTime;
	}
}
