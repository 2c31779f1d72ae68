using UnityEngine;
using UnityEngine.UI;

public class InteractionTabButton : MonoBehaviour
{
    public Image Icon;
    private IUsableClient _boundDevice;
    private bool _ignorePress;
    private string _fallbackName;

    /// <summary>
    /// A device tab responds to presses; its icon comes from the device.
    /// </summary>
    public void SetDevice(IUsableClient device)
    {
        _ignorePress = false;
        _boundDevice = device;
        Icon.sprite = device.GetIcon();
    }

    /// <summary>
    /// A title-only tab ignores presses and shows this title on hover.
    /// </summary>
    public void SetNonDevice(string title)
    {
        _ignorePress = true;
        _fallbackName = title;
    }

    public IUsableClient GetDevice()
    {
        return _boundDevice;
    }

    /// <summary>
    /// Tabs without a device sort first at -1; device tabs sort by network view id.
    /// </summary>
    public int GetUIPriority()
    {
        if (_boundDevice == null)
        {
            return -1;
        }
        return _boundDevice.GetViewId();
    }

    public void OnButtonPress()
    {
        //dont do this if its just a dead button
        if (_ignorePress)
        {
            return;
        }

        //just in case
        if (_boundDevice.IsNullOrDestroyed())
        {
            Debug.LogError("Received button press without device binding", this);
            return;
        }

        var interactClient = Singleton<GameManager>.Instance.FocusedPlayerReferenceCache.InteractClient;

        //unneccesary to TouchAndUse an already focused device
        if (interactClient.GetInUseDevice() != _boundDevice)
        {
            interactClient.TouchAndUse(_boundDevice);
        }
    }

    public void OnPointerEnter()
    {
        //dumb gross hack, but we only do color changes and text here if only we aint selected or hovering (because it might wrongfully change the header data, put it selected, and make state trouble)
        if (Icon.color == Singleton<RuntimeAssetManager>.Instance.RefList.UIBuilder.SelectedColor)
        {
            return;
        }

        Icon.color = Singleton<RuntimeAssetManager>.Instance.RefList.UIBuilder.HoverColor;

        var hoverName = _boundDevice.IsNullOrDestroyed() ? _fallbackName : _boundDevice.GetNameKey();

        hoverName = LocalizationUtilities.TryTranslation(hoverName).ToUpper();
        Singleton<InteractionTabManager>.Instance.SetTitleHover(hoverName);
    }

    public void OnPointerExit()
    {
        Singleton<InteractionTabManager>.Instance.SetTitleSelected();

        //dumb gross hack, but we only do color changes and text here if only we aint selected or hovering (because it might wrongfully change the header data, put it selected, and make state trouble)
        if (Icon.color == Singleton<RuntimeAssetManager>.Instance.RefList.UIBuilder.SelectedColor)
        {
            return;
        }

        Icon.color = Singleton<RuntimeAssetManager>.Instance.RefList.UIBuilder.DefaultColor;
    }

    /// <summary>
    /// Not selected only resets to default when not hovered, so a hover colour survives a refresh.
    /// </summary>
    public void Invalidate(bool isSelected)
    {
        if (isSelected)
        {
            Icon.color = Singleton<RuntimeAssetManager>.Instance.RefList.UIBuilder.SelectedColor;
        }
        else if (Icon.color != Singleton<RuntimeAssetManager>.Instance.RefList.UIBuilder.HoverColor)
        {
            Icon.color = Singleton<RuntimeAssetManager>.Instance.RefList.UIBuilder.DefaultColor;
        }
    }
}
