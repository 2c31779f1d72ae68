/*
 * Eases the CanvasRenderer's RGB toward TargetColor each frame and leaves its alpha alone. The
 * first Update after enable snaps straight to the target, later ones move a fixed fraction Speed
 * of the remaining gap, and OnDisable sets it up to snap again.
 */
using UnityEngine;

/// <summary>
/// ColorLerp will lerp the color of the attached CanvasRenderer towards a target color.
/// </summary>
public class ColorLerp : HurtMonoBehavior
{
    public Color TargetColor = Color.white;
    public float Speed = .1f;
    private Color _currentColor;
    private bool _hasSetImmediate;

    private CanvasRenderer _renderer;

	// Update is called once per frame
	void Update ()
    {
	    if (!_renderer)
	    {
	        _renderer = GetComponent<CanvasRenderer>();
	        if (!_renderer)
	        {
                Debug.LogError("You've got a ColorLerp that can't find an renderer! " + gameObject.name);
	            Destroy(this);
	            return;
	        }
	    }

        if (!_hasSetImmediate)
        {
            _currentColor = _renderer.GetColor();
            _currentColor = new Color(TargetColor.r, TargetColor.g, TargetColor.b, _currentColor.a);
            _hasSetImmediate = true;
        }
        else
        {
            // The fraction is applied per frame, so the speed depends on frame rate; with Speed
            // 0.1, a channel going from 0 to 1 reads 0.1, 0.19, then 0.271.
            _currentColor = Color.Lerp(_currentColor, new Color(TargetColor.r, TargetColor.g, TargetColor.b,  _currentColor.a), Speed);
        }

        _renderer.SetColor(_currentColor);
	}

    public void SetColor(Color color)
    {
        TargetColor = color;
    }

    private void OnDisable()
    {
        _hasSetImmediate = false;
    }
}
