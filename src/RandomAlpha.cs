/*
 * Flickers a CanvasRenderer's alpha by picking a random value in Range every Frequency seconds.
 * The value is either applied at once or eased toward each frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class RandomAlpha : HurtMonoBehavior
{
    public bool Instant;
    public float _target;
    private CanvasRenderer _canvasRenderer;
    public Vector2 Range;
    public float Frequency = 0.3f;

    public RandomAlpha()
    {
    }

    private void Start()
    {
        _canvasRenderer = GetComponent<CanvasRenderer>();
        // Frequency is the repeat interval in seconds, and it is read only here.
        InvokeRepeating("Flicker", 0, Frequency);
    }

    private void Flicker()
    {
        if (Instant)
        {
            _canvasRenderer.SetAlpha(UnityEngine.Random.Range(Range.x, Range.y));
        }
        else
        {
            _target = UnityEngine.Random.Range(Range.x, Range.y);
        }
    }

    private void Update()
    {
        if (Instant)
        {
            return;
        }

        // Moves 10% of the remaining gap each frame. Example: alpha 1 with target 0.5 becomes
        // 0.95.
        _canvasRenderer.SetAlpha(Mathf.Lerp(_canvasRenderer.GetAlpha(), _target, 0.1f));
    }
}
