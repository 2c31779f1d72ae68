/*
 * Shows the sprite of the current choice and fades its CanvasGroup toward a target alpha. Hide and
 * Show only set that target; Update moves alpha at 50 per second, so a full fade takes 0.02 s,
 * about one frame at 60 fps.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConstructionSelectedDisplay : HurtMonoBehavior
{ 
    private float _targetAlpha;
    private CanvasGroup _canvasGroup;

    public Image Sprite;

    public void Awake()
    {
        _targetAlpha = 1f;
        _canvasGroup = GetComponent<CanvasGroup>();
    }

    public void SetSprite(Sprite sprite)
    {
        Sprite.sprite = sprite;
    }

    public void Update()
    {
        _canvasGroup.alpha = Mathf.MoveTowards(_canvasGroup.alpha, _targetAlpha, Time.deltaTime * 50);
    }

    public void Hide()
    {
        _targetAlpha = 0f;
    }

    public void Show()
    {
        _targetAlpha = 1;
    }
}
