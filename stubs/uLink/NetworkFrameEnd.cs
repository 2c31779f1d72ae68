// Stand-in for uLink's per-frame network step (uLink networking library): at the end of every frame the library
// reports to the core callback, which lets the game recycle its per-frame streams.
using UnityEngine;

namespace uLink
{
	internal class NetworkFrameEnd : MonoBehaviour
	{
		static NetworkFrameEnd _instance;

		internal static void Ensure()
		{
			if (_instance != null) return;
			var go = new GameObject("uLink");
			go.hideFlags = HideFlags.HideAndDontSave;
			DontDestroyOnLoad(go);
			_instance = go.AddComponent<NetworkFrameEnd>();
		}

		void LateUpdate()
		{
			Network.coreCallback?.ReportFrameEnded();
		}
	}
}
