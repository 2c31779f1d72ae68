/*
 * One emote entry that shows the translated, upper-cased name and the sprite, and raises OnPressed
 * when clicked.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

[SDKScript]
public class EmoteButton : HurtMonoBehavior , IPointerClickHandler
{
    public Text NameText;
    public Image Image;
    public UnityEvent OnPressed;

    private void Awake()
    {
        // OnPressed is created in Awake, so any listeners assigned in the Inspector are replaced;
        // EmoteBrowserWindow adds its own.
        OnPressed = new UnityEvent();
    }

    public void Initialize(EmoteConfiguration config)
    {
        NameText.text = config.NameKey.TryTranslation().ToUpper();
        Image.sprite = config.Sprite;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        OnPressed.Invoke();
    }

    private void OnDestroy()
    {
        OnPressed.RemoveAllListeners();
    }
}
