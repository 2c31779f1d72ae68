/*
 * Copies another RawImage's texture onto a RawImage on its own object every frame, and hides
 * itself when the master is missing or has no texture.
 */
using UnityEngine;

[SDKScript(Full = true)]
public class RawImageSlave : MonoBehaviour
{
    public UnityEngine.UI.RawImage Master;

    UnityEngine.UI.RawImage _slave;

    public void Awake()
    {
        _slave = gameObject.GetOrAddComponent<UnityEngine.UI.RawImage>();
    }

    public void Update()
    {
        // Unity's bool conversion treats a destroyed master as missing, as well as a null one.
        if (!Master)
        {
            _slave.enabled = false;
            return;
        }

        _slave.texture = Master.texture;
        _slave.enabled = _slave.texture != null;
    }
}
