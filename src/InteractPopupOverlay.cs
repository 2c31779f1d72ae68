/*
 * Shows the interaction prompt for whatever the player can use, either as translated text or as an
 * icon with a circular hold-progress wipe, depending on OldInteractionText. OpenOverlay starts an
 * iterator and runs its first step at once. Update keeps stepping it each frame until it finishes,
 * and only then drives the hold wipe. Pickup prompts can take several frames because they wait for
 * the item to be found and deserialized, and Root becomes visible only when the iterator reaches
 * its end. CloseOverlay drops a pending iterator, so an unfinished open does not show after
 * closing.
 */
using System.Collections;
using Candlelight;
using UnityEngine;
using UnityEngine.UI;

public class InteractPopupOverlay : Singleton<InteractPopupOverlay>
{
  public bool OldInteractionText = true;

  public GameObject Root = null;
  public Image BackgroundImage = null;
  public Image CircleWipe = null;
  public Image CircleWipeBackground = null;
  public Image Icon = null;
  public Text InteractText = null;

  public InteractionDisplayData Data;

  IEnumerator _currentOpenAsync;

  private Color _interactionVerbColor;

  public void Start()
  {
    InteractText.gameObject.SetActive(false);
    Root.SetActive(false);
    // The icon's starting colour is kept so verb icons can be restored after a pickup prompt has
    // tinted the icon white.
    _interactionVerbColor = Icon.color;
  }

  public void OpenOverlay(InteractionDisplayData data)
  {
    _currentOpenAsync = OpenOverlayAsync(data);
    //run the first step synchronously
    _currentOpenAsync.MoveNext();
  }

  private IEnumerator OpenOverlayAsync(InteractionDisplayData data)
  {
    InteractText.gameObject.SetActive(OldInteractionText);
    CircleWipe.gameObject.SetActive(!OldInteractionText);
    CircleWipeBackground.gameObject.SetActive(!OldInteractionText);
    Icon.gameObject.SetActive(!OldInteractionText);
    BackgroundImage.gameObject.SetActive(!OldInteractionText);

    Data = data;

    if (OldInteractionText)
    {
      // The use key name is translated from the current control mapping and fills the first
      // placeholder of each format.
      string useKey = LocalizationUtilities.TryTranslation($"UI/InputElements/{Singleton<OptionsManager>.Instance.ControlMappingQuery.GetMapping("Use")}");
      string format;

      //the text is not pickups
      if (data.InteractionVerb != EInteractionVerb.ItemIconDefer)
      {
        if (Data.HoldToUse)
        {
          format = LocalizationUtilities.TryTranslation("InteractionPopup/Hold To Use Format");
        }
        else
        {
          format = LocalizationUtilities.TryTranslation("InteractionPopup/Press To Use Format");
        }

        string result = LocalizationUtilities.TryTranslation(data.InteractionVerb);

        InteractText.text = string.Format(format, useKey, result).ToUpper();
      }
      else //the text is for a pickup
      {
        format = LocalizationUtilities.TryTranslation("InteractionPopup/Press to Pickup Format");

        int stackSize = data.ItemStackSize;
        ItemObject item;
        do
        {
          item = Singleton<GlobalItemManager>.Instance.GetItem(data.ItemId, true);
          // This yields at least once even when the item is found immediately, so a pickup prompt
          // appears on the next Update at the earliest.
          yield return null;
        } while (item == null);

        while (!item.IsDeserialized())
        {
          yield return null;
        }

        string nameKey = item.GetNameKey();
        string itemName = LocalizationUtilities.TryTranslation(nameKey);
        Color itemRarityCol = RuntimeAssetManager.Instance.RefList.UIBuilder.GetRarityColor(item.GetRarity());

        var hsv = new Candlelight.ColorHSV(itemRarityCol);
        // The rarity colour keeps its hue and brightness, but its saturation is cut to three
        // quarters, for example from 0.8 to 0.6. The result is wrapped around the name as a rich
        // text colour tag.
        var darkishColor = new Candlelight.ColorHSV(hsv.Hue, hsv.Saturation * 0.75f, hsv.Value, hsv.Alpha).ToColor();

        string itemNameWithCol = string.Format("<color={0}>{1}</color>", darkishColor.ToHexString(), itemName);

        string final = string.Format(format, useKey, itemNameWithCol);

        // The stack count is appended only when it is above one; for example, a stack of 5 adds "
        // (5)".
        if (stackSize > 1)
        {
          final = string.Format("{0} ({1})", final, stackSize);
        }

        InteractText.text = final.ToUpper();
      }

      // A blocked reason replaces the whole prompt with its own translated text, which is not
      // upper-cased.
      if (Data.BlockedReason != EInteractionBlockedReason.None)
      {
        InteractText.text = LocalizationUtilities.TryTranslation($"InteractionPopup/BlockedReasons/{Data.BlockedReason}");
      }
    }
    else
    {
      //use animation
      CircleWipe.gameObject.SetActive(data.HoldToUse);
      CircleWipeBackground.gameObject.SetActive(data.HoldToUse);

      //set the icon
      if (data.InteractionVerb == EInteractionVerb.ItemIconDefer)
      {
        //for now make it white
        Icon.color = Color.white;

      }
      else
      {
        Icon.sprite = SpriteResourceLoader.GetSprite(Data.InteractionVerb.ToString(), false);
        Icon.color = _interactionVerbColor;
      }
    }

    Root.SetActive(true);
    _currentOpenAsync = null;
  }

  public void CloseOverlay()
  {
    _currentOpenAsync = null;
    Root.SetActive(false);
  }

  public void Update()
  {
    //if our async open is still in progress, don't do anything else
    if (_currentOpenAsync != null)
    {
      _currentOpenAsync.MoveNext();
      return;
    }

    if (Data == null || !Data.HoldToUse)
    {
      return;
    }

    if (Data.HoldStartTime > 0f)
    {
      CircleWipe.gameObject.SetActive(true);
      float t = Time.time;

      // The fill runs from 0 at HoldStartTime to 1 at HoldEndTime and is clamped; with a start of
      // 10 and an end of 12, a time of 11 gives 0.5.
      CircleWipe.fillAmount = Data.HoldStartTime <= 0 ? 0 : Mathf.InverseLerp(Data.HoldStartTime, Data.HoldEndTime, t);
    }
    else
    {
      CircleWipe.gameObject.SetActive(false);
    }
  }
}
