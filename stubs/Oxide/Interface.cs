// Stand-in for Oxide.Core (plug-in host): no plug-ins are loaded, so Initialize has nothing to load and every
// CallHook answers null (no plug-in vetoes or overrides anything).
namespace Oxide.Core
{
	public static class Interface
	{
		public static void Initialize() { }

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
