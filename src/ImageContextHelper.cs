/*
 * Tints an Image with default, hover and selected colours, which are read from the UI builder on
 * every access. Hover and exit tinting leave the image alone while it shows the selected colour.
 * Selection is therefore tracked only by the image's current colour, and SetDefaultColor clears
 * it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[SDKScriptAttribute(NoMethods = false)]
public class ImageContextHelper : MonoBehaviour
{

    public Image Image;

    Color DefaultColor { get { return Singleton<RuntimeAssetManager>.Instance.RefList.UIBuilder.DefaultColor; } }
    Color SelectedColor { get { return Singleton<RuntimeAssetManager>.Instance.RefList.UIBuilder.SelectedColor; } }
    Color HoverColor { get { return Singleton<RuntimeAssetManager>.Instance.RefList.UIBuilder.HoverColor; } }

    private void Awake()
    {
        // Falls back to an Image on the same object when none was assigned in the inspector.
        if (Image == null)
        {
            Debug.LogWarning("ImageContextHelper.Image was not assigned");
            Image = GetComponent<Image>();
            if(Image == null)
            {
                Debug.LogError("Failed to find Image in GetComponent");
            }
        }
    }

    private void SetColor(Color color)
    {
        Image.color = color;
    }

    public void SetSelectedColor()
    {
        SetColor(SelectedColor);
    }

    public void SetDefaultColor()
    {
        Image.color = DefaultColor;
    }

    public void OnPointerEnter()
    {
        if(Image.color == SelectedColor)
        {
            return;
        }
        Image.color = HoverColor;
    }

    public void OnPointerExit()
    {
        if (Image.color == SelectedColor)
        {
            return;
        }
        Image.color = DefaultColor;
    }
}
