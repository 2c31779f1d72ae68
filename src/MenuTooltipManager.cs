/*
 * Holds the single tooltip panel and label that every MenuTooltip writes to. The panel is hidden
 * in Start, and Open moves it to the last sibling so it draws above the other children of its
 * parent.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuTooltipManager : Singleton<MenuTooltipManager>
{
    public RectTransform Container;
    public Text Text;

    void Start()
    {
        Close();
    }

    public void SetString(string s)
    {
        Text.text = s;
    }

    public void SetPosition(Vector3 pos)
    {
        Container.position = pos;
    }

    public void Close()
    {
        Container.gameObject.SetActive(false);
    }

    public void Open()
    {
        Container.transform.SetAsLastSibling();
        Container.gameObject.SetActive(true);
    }
}
