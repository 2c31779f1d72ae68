/*
 * Every slow tick, widens the RectTransform to the text length times Bias and keeps its height.
 * For example, 12 characters at Bias 8 give a width of 96. Returns 20f to SlowUpdater.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextAutoFit : SlowUpdater
{
    RectTransform _transform;
    Text _text;

    Vector2 _lastSize;

    public float Bias = 1f;

    private void Awake()
    {
        _text = GetComponent<Text>();
        _transform = GetComponent<RectTransform>();
    }

    public override float SlowUpdate(float tickSizes)
    {
        var proposedSize = new Vector2(_text.text.Length * Bias, _transform.sizeDelta.y);
        if (proposedSize != _lastSize)
        {
            _transform.sizeDelta = proposedSize;
            _lastSize = proposedSize;
        }

        return 20f;
    }
}
