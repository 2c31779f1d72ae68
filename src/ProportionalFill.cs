/*
 * Every frame, including in the editor, sizes this RectTransform to a fraction of the screen.
 * Example: 1920x1080 with Proportions (0.5, 0.25) gives 960x270.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ProportionalFill : HurtMonoBehavior
{
    public Vector2 Proportions;
    private RectTransform _transform;

    public ProportionalFill()
    {
    }

    private void Start()
    {
        _transform = GetComponent<RectTransform>();
    }

    private void Update()
    {
        _transform.sizeDelta = new Vector2(Screen.width * Proportions.x, Screen.height * Proportions.y);
    }
}
