/*
 * On wake, moves the main camera to this object's position and rotation.
 */
using UnityEngine;

[SDKScript]
public class MenuCamPos : HurtMonoBehavior
{
    public void Awake()
    {
        Camera.main.transform.position = this.transform.position;
        Camera.main.transform.rotation = this.transform.rotation;
    }
}
