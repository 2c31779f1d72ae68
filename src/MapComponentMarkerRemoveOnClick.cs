/*
 * Removes a client-side map marker when the chosen mouse button, right by default, is released
 * over it, by deregistering the marker's data from MapManagerClient.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[SDKScript]
public class MapComponentMarkerRemoveOnClick : MonoBehaviour, IPointerUpHandler
{
    public PointerEventData.InputButton InputButton = PointerEventData.InputButton.Right;
    private MapComponentMarker _markerObject;

    public void Awake()
    {
        _markerObject = GetComponent<MapComponentMarker>();
		var trigger = gameObject.GetOrAddComponent<UnityEngine.EventSystems.EventTrigger>();
    }

	public void OnPointerUp(PointerEventData eventData)
	{
		if (eventData.button != InputButton)
		{
			return;
		}

		Singleton<MapManagerClient>.Instance.DeregisterClientsideMarker(_markerObject.Data);
	}
}
