/*
 * Gives the child network views of one networked object their own view IDs. On the server,
 * OnNetInstantiate allocates one ID per child view and registers each child in the culling group
 * at the object's position. It then sends the IDs to the other peers through the buffered IV RPC
 * and forwards OnNetInstantiate to each child. Clients apply the received IDs in IV. OnNetDestroy
 * forwards the destroy message to the children, returns their IDs on the server and unregisters
 * each view.
 */
using UnityEngine;
using uLink;

[SDKScript(Full = true)]
public class NestedNetworkViews : HurtMonoBehavior, IPreBuildStep
{
	public GameObject[] ChildObjects;
	[HideInInspector]
	public HNetworkView[] ChildViews;
	private HNetworkViewID[] _viewIds;
	
    public void Awake()
    {
        _viewIds = new HNetworkViewID[ChildObjects.Length];
     }

    private void OnNetInstantiate()
    {
        if (!uLink.Network.isServer) return;

        _viewIds = new HNetworkViewID[ChildObjects.Length];

        for (var i = 0; i < ChildViews.Length; i++)
        {
            _viewIds[i] = HNetworkManager.Instance.AllocateNetworkViewId();
            ChildViews[i].ViewID = _viewIds[i];
            HNetworkManager.Instance.SetupManualView(ChildViews[i], NetworkCullManager.Instance.GetGroupByPosition(transform.position), true);
        }

			// OthersBuffered keeps the call stored, so clients that connect later still receive
			// the IDs.
			RPC("IV", uLink.RPCMode.OthersBuffered, _viewIds);
			
			for (var i = 0; i < ChildViews.Length; i++)
			{
				ChildViews[i].SendMessage("OnNetInstantiate", SendMessageOptions.DontRequireReceiver);
			}
	}
	
	[uLink.RPC]
	public void IV(HNetworkViewID[] viewIds, uLink.NetworkMessageInfo info)
	{
		_viewIds = viewIds;

		if (uLink.Network.isServer) return;

		// IDs are matched to children by index, so the client's child count must equal the number
		// of IDs sent.
		if (ChildViews.Length != viewIds.Length)
		{
			Debug.LogError(string.Format("Incorrect number of child views. Expected {0}, got {1}", viewIds.Length, ChildViews.Length));
			return;
		}

		for (var i = 0; i < ChildViews.Length; i++)
		{
			ChildViews[i].ViewID = viewIds[i];
			// Clients register children with group 0 rather than a position-based group.
			HNetworkManager.Instance.SetupManualView(ChildViews[i], 0, true);
			ChildViews[i].SendMessage("OnNetInstantiate", SendMessageOptions.DontRequireReceiver);
		}
	}

    public void OnNetDestroy()
    {
	    if (ChildViews == null) return;
	    
		for (var i = 0; i < _viewIds.Length; i++)
		{
			ChildViews[i].SendMessage("OnNetDestroy", SendMessageOptions.DontRequireReceiver);

			if (uLink.Network.isServer)
			{
				HNetworkManager.Instance.ReturnViewId(_viewIds[i]);
			}

			HNetworkManager.Instance.RemoveManualView(_viewIds[i], gameObject);
			_viewIds[i] = HNetworkViewID.unassigned;
		}
	}

    public void OnPrebuild()
    {
       
    }

    public void OnPostPrebuild()
    {
    }
}
