/*
 * Draws a half-transparent box over the slot under the dragged item. The box is white when
 * MoveResult is Valid or ValidSwap and red otherwise. It is hidden at the start of every frame and
 * shown only over ItemSlot or ProxySlot targets that can take neither an insert nor a stack.
 */
using UnityEngine;
using UnityEngine.UI;

public class DragInventorySlotPredictor : Singleton<DragInventorySlotPredictor>
{
    public DragInventoryItem Dragger;
    public RectTransform RectTransform;

    private CanvasGroup _canvasGroup;
    private Image _image;

    public override void Awake()
    {
        base.Awake();
        _canvasGroup = gameObject.GetOrAddComponent<CanvasGroup>();            
        // Without blocking raycasts, the overlay is skipped by UI raycasts, so it does not hide
        // the slots beneath it from the dragger's hit tests.
        _canvasGroup.blocksRaycasts = false;
        _canvasGroup.interactable = false;
        _canvasGroup.alpha = 0f;

        RectTransform = GetComponent<RectTransform>();
        _image = GetComponent<Image>();
    }

    public void Update()
    {
        _canvasGroup.alpha = 0f;

        if (Dragger.Source == null)
        {
            return;
        }

        var slot = Dragger.CurrentSlot;
        if (slot == null || !(Dragger.CurrentSlot is ItemSlot || Dragger.CurrentSlot is ProxySlot) || Dragger.CanInsert || Dragger.CanStack)
        {
            // Nothing we can do with this slot, or the rendered items will cover this slot entirely...
            return;
        }

        _canvasGroup.alpha = 1;
        if (Dragger.MoveResult == EMoveTestResult.Valid || Dragger.MoveResult == EMoveTestResult.ValidSwap)
        {
            _image.color = Color.white.WithAlpha(0.5f);
        }
        else
        {
            _image.color = Color.red.WithAlpha(0.5f);
        }

        Rect totalRect = slot.GetItemScreenRect(Dragger.Source, Coord.Zero);
        var lastSize = RectTransform.sizeDelta;
        RectTransform.sizeDelta = totalRect.size;
        RectTransform.position = totalRect.min;
        // In a frame where the size changed, the box stays hidden; it shows from the next frame
        // with an unchanged size.
        if (lastSize != totalRect.size)
        {
            _canvasGroup.alpha = 0;
        }

        // The shift is in whole slot sizes: a 40x40 slot with DropOffset (0,-2) moves the box by
        // (0,+80).
        if (!slot.ItemSprite.TakeNativeAspect && slot.IsSpatial() && Dragger.DropOffset != Coord.Zero)
        {
            var sizeVec = slot.RectTransform.rect.size;
            RectTransform.position -= new Vector3(sizeVec.x * Dragger.DropOffset.X, sizeVec.y * Dragger.DropOffset.Y);
        }
    }
}
