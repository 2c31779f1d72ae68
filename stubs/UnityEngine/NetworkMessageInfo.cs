// Stand-in for UnityEngine.NetworkMessageInfo (Unity engine API): the engine's own RPC message info, which RPC
// methods must not take in place of uLink's; the game only names the type to detect that mistake.
namespace UnityEngine
{
	public struct NetworkMessageInfo
	{
	}
}
