/*
 * Checks every quarter second, starting at once, for a child LayoutElement. When it finds one, it
 * sets that element's RectTransform offsets from the four margin fields and then removes itself,
 * which ends the checks.
 */
using UnityEngine;
using UnityEngine.UI;

public class CustomCaretPositioner : HurtMonoBehavior
{
    public float Top = 0;
    public float Bottom = 16;
    public float Left = 10;
    public float Right = 10;

	// Use this for initialization
	void Awake ()
	{
        //Need to do this after some initialization
	    InvokeRepeating("Think", 0, 0.25f);
	}

    void Think()
    {
        var caret = GetComponentInChildren<LayoutElement>();
        if (!caret) return;
        var caretRect = caret.GetComponent<RectTransform>();

        caretRect.offsetMin = new Vector2(Left, Bottom);
        caretRect.offsetMax = new Vector2(Right, Top);

        Destroy(this);
    }
}
