// Stand-in for uLink.NetworkView (uLink networking library): a plain component; the game's own HNetworkView does the work.
namespace uLink
{
	public class NetworkView : UnityEngine.Component { }
}
