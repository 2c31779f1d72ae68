/*
 * Each frame shows an icon for what the current drag would do, read from the DragInventoryItem
 * singleton, and hides the Image when no icon applies.
 */
using UnityEngine;
using UnityEngine.UI;

public class DragInventoryContextSprite : MonoBehaviour
{
    private DragInventoryItem _dragger;
    private Image ContextSprite;

    public Sprite SwapSprite;
    public Sprite InsertSprite;
    public Sprite MoveSprite;
    public Sprite StackSprite;
    public Sprite DropSprite;

    public void Awake()
    {
        _dragger = Singleton<DragInventoryItem>.Instance;

        ContextSprite = GetComponent<Image>();
    }

    void Update()
    {
        ContextSprite.sprite = GetModeSprite();
        ContextSprite.enabled = ContextSprite.sprite != null;
    }

    private Sprite GetModeSprite()
    {
        // Checks run in priority order: generic action, drop, insert, stack, move, swap. The first
        // match wins, so a target that allows both insert and stack shows the insert sprite.
        if (_dragger.GenericActionSprite != null)
        {
            return _dragger.GenericActionSprite;
        }
        else if (_dragger.IsDrop)
        {
            return DropSprite;
        }
        else if (_dragger.CanInsert)
        {
            return InsertSprite;
        }
        else if (_dragger.CanStack)
        {
            return StackSprite;
        }
        else if (_dragger.MoveResult == EMoveTestResult.Valid)
        {
            return MoveSprite;
        }
        else if (_dragger.MoveResult == EMoveTestResult.ValidSwap)
        {
            return SwapSprite;
        }

        return null;
    }
}
