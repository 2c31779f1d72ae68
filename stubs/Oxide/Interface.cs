// Stand-in for Oxide.Core (plug-in host): no plug-ins are loaded, so Initialize only marks the host ready and
// every CallHook answers null (no plug-in vetoes or overrides anything).
namespace Oxide.Core
{
	public static class Interface
	{
		internal static bool Initialized;

		public static void Initialize() { Initialized = true; }

		public static object CallHook(string hook, params object[] args) { return null; }
	}
}

namespace Oxide.Core.Libraries.Covalence
{
	// A plug-in's view of a connected player; nothing here creates one.
	public interface IPlayer
	{
	}
}
