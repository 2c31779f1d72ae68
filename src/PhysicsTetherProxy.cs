/*
 * Draws a tether line between two networked objects and stretches a box collider along it.
 * SetTethers stores two view ids, and Update keeps trying to resolve each one to a transform,
 * preferring a tetherable proxy's visual transform and offset over the view's own transform. Until
 * both ends resolve, the line collapses to the origin.
 */
using UnityEngine;
using uLink;

[SDKScript]
public class PhysicsTetherProxy : HurtMonoBehavior
{
	public LineRenderer LineRenderer;
	public Transform ObjectA;
	public Vector3 OffsetA;
	public Transform ObjectB;
	public Vector3 OffsetB;
	private HNetworkViewID? _viewA;
	private HNetworkViewID? _viewB;

	public BoxCollider InteractionCollider;

	private Vector3[] _positionsBuffer = new Vector3[2];

	public void Awake()
	{
		LineRenderer = GetComponent<LineRenderer>();
	}

	private void OnNetInstantiate()
	{
		ObjectA = null;
		ObjectB = null;
		_viewA = null;
		_viewB = null;
	}

	[RPC]
	public void SetTethers(HNetworkViewID viewIdA, HNetworkViewID viewIdB)
	{
		ObjectA = null;
		ObjectB = null;
		_viewA = viewIdA;
		_viewB = viewIdB;
	}

	public void Update()
	{
		// Resolution also runs again if the resolved transform is destroyed, because a destroyed
		// Unity object compares equal to null.
		if (_viewA != null && ObjectA == null)
		{
			HNetworkView nView = HNetworkManager.Instance.FindView(_viewA.Value);
			if (nView != null)
			{
				IPhysicsTetherableProxy proxy = nView.GetComponentByInterface<IPhysicsTetherableProxy>();
				if(proxy != null)
				{
					ObjectA = proxy.GetVisualTransform();
					OffsetA = proxy.GetTransformOffset();
				}
				else
				{
					ObjectA = nView.transform;
					OffsetA = Vector3.zero;
				}
			}
		}
		if (_viewB != null && ObjectB == null)
		{
			HNetworkView nView = HNetworkManager.Instance.FindView(_viewB.Value);
			if (nView != null)
			{
				var proxy = nView.GetComponent<IPhysicsTetherableProxy>();
				if(proxy != null)
				{
					ObjectB = proxy.GetVisualTransform();
					OffsetB = proxy.GetTransformOffset();
				}
				else
				{
					ObjectB = nView.transform;
					OffsetB = Vector3.zero;
				}
			}
		}

		if (ObjectA == null || ObjectB == null)
		{
			_positionsBuffer[0] = Vector3.zero;
			_positionsBuffer[1] = Vector3.zero;
			LineRenderer.SetPositions(_positionsBuffer);
		}
		else
		{
			// The collider is placed from the endpoints the buffer still holds from the previous
			// frame. For ends (0,0,0) and (0,0,4), size is (0.4,0.4,4), center is (0,0,2), and
			// LookAt aims its local Z at the far end.
			Vector3 diff = _positionsBuffer[1] - _positionsBuffer[0];
			var dif = diff.magnitude;
			transform.position = _positionsBuffer[0];
			InteractionCollider.size = new Vector3(0.4f,0.4f,dif);
			InteractionCollider.center = new Vector3(0,0,dif/2);
			InteractionCollider.transform.LookAt(_positionsBuffer[1]);


			// Offsets rotate with their object, so offset (0,0,1) on an object yawed 90 degrees
			// adds (1,0,0).
			_positionsBuffer[0] = ObjectA.position + (ObjectA.rotation * OffsetA);
			_positionsBuffer[1] = ObjectB.position + (ObjectB.rotation * OffsetB);
			LineRenderer.SetPositions(_positionsBuffer);
		}
	}
}
