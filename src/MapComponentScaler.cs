/*
 * Each frame converts the stored Scale from map metres into UI size by multiplying by
 * MapWindow.NativeScale over PixelsPerMeter, can divide out the parent's x scale, and writes the
 * result to sizeDelta or localScale as ScaleMode selects.
 */
using UnityEngine;

[SDKScript(Full = true)]

public class MapComponentScaler:MonoBehaviour {
    public enum EScaleMode {
        SizeDelta,
        Transform
    }

    public EScaleMode ScaleMode;
    public bool InvertFromParent;

    RectTransform _rectTransform;
    public Vector3 Scale;
    

    
    public void Awake() {
        _rectTransform = GetComponent<RectTransform>();
    }

    public void SetScale(Vector3 scale) {
        Scale = scale;
    }

    public void Update() {
        var c = Scale;
        // With Scale (4, 4, 1) and NativeScale 2, c becomes (8, 8, 2).
        c *= MapWindow.NativeScale / MapWindow.PixelsPerMeter;
        if (InvertFromParent && transform.parent) {
            c *= 1f / transform.parent.localScale.x;            
        }
        // Both branches write only when the value differs.
        if (ScaleMode == EScaleMode.SizeDelta && _rectTransform.sizeDelta != c.xy()) {
            _rectTransform.sizeDelta = c.xy();
        }

        if (ScaleMode == EScaleMode.Transform && transform.localScale != c) {
            transform.localScale = c;
        }
    }

}
