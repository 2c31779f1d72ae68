/*
 * Registers with a VehicleAttachmentManager under its key, if one is set, and exposes an event
 * that toggles its visibility.
 */
using UnityEngine;

[SDKScript]
public class VehicleAttachment : MonoBehaviour
{

	public KeyObject AttachmentKey;

	public BoolEvent SetActive;
	
	public void Register(VehicleAttachmentManager manager)
	{
		if(AttachmentKey != null)
		{
			manager.RegisterAttachment(this);
		}
	}
}
