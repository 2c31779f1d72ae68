/*
 * Lets the player recolour an item's three colour channels while watching a 3D preview. SetTarget
 * collects the mesh attachment configurations of the item and of any items nested in it, then
 * builds them on the MeshAttachmentBaker with the item's current colours and pose. Each frame,
 * LateUpdate renders that preview manually through PreviewCamera, with drag rotation and scroll
 * zoom. The colour buttons choose which channel the HSV picker edits, and every change is pushed
 * to the baker. StartAccept asks for confirmation; FinalAccept then sends the colours and the
 * consumable to the GlobalItemManager and closes the window.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ItemCustomisationWindow : InteractionWindowBase<ItemCustomisationWindow>
{
  public MeshAttachmentBaker Baker;
  public Camera PreviewCamera;
  public RawImage RenderTarget;
  public ColorButtonBordered[] ColorButtons;
  public HSVColorPanel ColorPicker;

  private ItemObject _target;
  private ItemObject _consumable;

  /// <summary>
  /// Awake sizes this to ColorButtons, but the code indexes channels 0 to 2, so at least three
  /// buttons are expected.
  /// </summary>
  private Color[] _colors;
  private int _colorChannel = 0;

  private ItemPoseData.ZoomParameters _zoomParams;

  public float RotationSpeed = 1f;
  private Vector3 _previewRotation;

  private HashSet<SkinnedMeshAttachmentConfiguration> _attachmentCache = new HashSet<SkinnedMeshAttachmentConfiguration>();
  private List<ItemComponentMeshAttachmentsBase> _attachmentComponentCache  = new List<ItemComponentMeshAttachmentsBase>();

  public void SetFocusedColorChannel(int index)
  {
    // The channel is clamped, but the highlight compares the raw index; for example, index 5 with
    // three buttons edits channel 2 while no button shows as selected.
    _colorChannel = Mathf.Clamp(index, 0, ColorButtons.Length - 1);

    for (int i = 0; i < ColorButtons.Length; i++)
    {
      ColorButtons[i].SetSelected(index == i);
      ColorButtons[i].SetColor(_colors[i]);
    }

    ColorPicker.OnColorPicked(_colors[_colorChannel]);
    ColorPicker.gameObject.SetActive(true);
  }

  public void SetColor(Color color)
  {
    _colors[_colorChannel] = color;

    ColorButtons[_colorChannel].SetColor(color);

    // All three channels are sent to every attachment, not only the edited one.
    Baker.SetColorsAll(_colors[0], _colors[1], _colors[2]);
  }

  public void FinalAccept()
  {
    Singleton<GlobalItemManager>.Instance.ColorItemClient(_target, _colors[0], _colors[1], _colors[2], _consumable);
    Close();
  }

  public void StartAccept()
  {
    ConfirmationModalWindow confirmAlreadyReallyDudeGosh = WindowManager.GetWindow<ConfirmationModalWindow>(false);
    confirmAlreadyReallyDudeGosh.SetContext(Singleton<GameManager>.Instance.FocusedPlayer);
    confirmAlreadyReallyDudeGosh.Open();
    // The confirm listener is added after the modal opens, and the message names the target and
    // the consumable through their string forms.
    confirmAlreadyReallyDudeGosh.OnConfirm.AddListener(FinalAccept);

    confirmAlreadyReallyDudeGosh.SetMessage(string.Format("Recolor {0} and consume {1}?", _target, _consumable));
  }

  public void OnPreviewDrag(BaseEventData data)
  {
    PointerEventData drag = data as PointerEventData;

    if (drag != null)
    {
      // Horizontal drag yaws and vertical drag pitches with the sign flipped; a delta of (10, 5)
      // at speed 1 adds 10 to y and -5 to x.
      _previewRotation.y += drag.delta.x * RotationSpeed;
      _previewRotation.x += drag.delta.y * RotationSpeed * -1;
    }
  }

  protected override void Awake()
  {
    base.Awake();
    _zoomParams = new ItemPoseData.ZoomParameters()
    {
      FinalCoefficient = 1f,
      Mode = ItemPoseData.ZoomParameters.ZoomMode.Magnitude,
      UseAspect = false,

      X = true,
      Y = true,
      Z = true,
    };
    _colors = new Color[ColorButtons.Length];
  }

  public float ZoomSpeed = 1f;
  private float _zoomDist = 1f;
  public Color AmbientColor = Color.grey;

  private void LateUpdate()
  {
    Baker.SetLOD(ELODState.High);

    float scrollAmountThisFrame = Singleton<GameManager>.Instance.CurrentPlayerInput.GetAxis("Scroll");
    // Scrolling up moves the camera closer; at ZoomSpeed 1, a scroll of 0.5 takes a distance of 2
    // down to 1.5, and the distance never goes below 0.1.
    _zoomDist += scrollAmountThisFrame * ZoomSpeed * -1f;
    _zoomDist = Mathf.Max(_zoomDist, 0.1f);

    PreviewCamera.transform.rotation = Quaternion.Euler(_previewRotation);
    PreviewCamera.farClipPlane = 10f;
    Bounds b = Baker.GetCurrentBounds();
    ItemPose.Zoom(PreviewCamera, b, _zoomParams);
    // ItemPose.Zoom frames the bounds first, then the camera is moved along its view line so that
    // it sits exactly _zoomDist from the bounds centre.
    Vector3 forward = (b.center - PreviewCamera.transform.position).normalized;

    PreviewCamera.transform.position = b.center - forward * _zoomDist;

    // The far plane starts at 10 and grows for large zooms to keep the item inside it; for
    // example, a distance of 20 gives 22.
    PreviewCamera.farClipPlane = Mathf.Max(_zoomDist * 1.1f, PreviewCamera.farClipPlane);

    //Manual ambient light!
    Color prevAmbient = RenderSettings.ambientLight;
    // The ambient colour is swapped only around this manual render and then restored, so the rest
    // of the scene keeps its own lighting.
    RenderSettings.ambientLight = AmbientColor;

    PreviewCamera.Render();

    RenderSettings.ambientLight = prevAmbient;
  }

  public void SetTarget(ItemObject target)
  {
    // Selecting the same item again keeps the current preview and colours; OnClose clears the
    // target, so reopening the window rebuilds the preview.
    if (_target == target)
    {
      return;
    }
    _target = target;

    Baker.Clear();
    _zoomDist = 2f;

    //get the character skeleton first
    Character character = null;
    _attachmentCache.Clear();

    _attachmentComponentCache.Clear();
    target.GetComponents(_attachmentComponentCache);
    foreach (ItemComponentMeshAttachmentsBase otherItemMeshAttachmentComponent in _attachmentComponentCache)
    {
      for (int i = 0; i < otherItemMeshAttachmentComponent.MeshAttachmentGroups.Count; i++)
      {
        for (int j = 0; j < otherItemMeshAttachmentComponent.MeshAttachmentGroups[i].Configs.Length; j++)
        {
          // The first character listed by the first configuration found becomes the preview
          // character, and any configuration not compatible with it is skipped.
          if (character == null)
          {
            character = otherItemMeshAttachmentComponent.MeshAttachmentGroups[i].Configs[j].CompatibleCharacters[0];
          }

          bool shouldAdd = false;

          for (int k = 0; k < otherItemMeshAttachmentComponent.MeshAttachmentGroups[i].Configs[j].CompatibleCharacters.Length; k++)
          {
            if (character == otherItemMeshAttachmentComponent.MeshAttachmentGroups[i].Configs[j].CompatibleCharacters[k])
            {
              shouldAdd = true;
              break;
            }
          }

          if (!shouldAdd)
          {
            continue;
          }

          // The set stores a configuration only once, even when it is reached twice, for example
          // through both the item and a nested item.
          _attachmentCache.Add(otherItemMeshAttachmentComponent.MeshAttachmentGroups[i].Configs[j]);
        }
      }
    }

    ItemComponentCustomColors colorComponent = target.GetComponent<ItemComponentCustomColors>();

    if (colorComponent != null)
    {
      _colors[0] = colorComponent.Color1;
      _colors[1] = colorComponent.Color2;
      _colors[2] = colorComponent.Color3;

      // Each channel is focused and set in turn so that its button and the baker both receive the
      // stored colour; the picker is then hidden again.
      SetFocusedColorChannel(0);
      SetColor(colorComponent.Color1);

      SetFocusedColorChannel(1);
      SetColor(colorComponent.Color2);

      SetFocusedColorChannel(2);
      SetColor(colorComponent.Color3);

      ClearSelectedColor();
    }
    else
    {
      // Without a colour component, every channel is transparent black.
      _colors[0] = Color.black;
      _colors[0].a = 0;
      _colors[1] = Color.black;
      _colors[1].a = 0;
      _colors[2] = Color.black;
      _colors[2].a = 0;
    }
    
    ItemComponentMaskStorage maskStorageComponent = target.GetComponent<ItemComponentMaskStorage>();

    MeshAttachmentMask mask = null;
    // With no mask storage, the mask stays null and is still passed to GetMaskIndex for every
    // configuration.
    if (maskStorageComponent != null)
    {
      mask = maskStorageComponent.Mask;
    }

    ItemComponentItemStorage potentialItemStorageComponent = target.GetComponent<ItemComponentItemStorage>();

    if (potentialItemStorageComponent != null)
    {
      for (int i = 0; i < potentialItemStorageComponent.NestedItems.Length; i++)
      {
        if (potentialItemStorageComponent.NestedItems[i] != null)
        {
          ItemComponentMeshAttachmentsBase otherItemMeshAttachmentComponent = potentialItemStorageComponent.NestedItems[i].GetComponent<ItemComponentMeshAttachmentsBase>();

          if (otherItemMeshAttachmentComponent != null)
          {
            for (int j = 0; j < otherItemMeshAttachmentComponent.MeshAttachmentGroups.Count; j++)
            {
              for (int k = 0; k < otherItemMeshAttachmentComponent.MeshAttachmentGroups[j].Configs.Length; k++)
              {
                if (character == null)
                {
                  character = otherItemMeshAttachmentComponent.MeshAttachmentGroups[j].Configs[k].CompatibleCharacters[0];
                }

                bool shouldAdd = false;

                for (int l = 0; l < otherItemMeshAttachmentComponent.MeshAttachmentGroups[j].Configs[k].CompatibleCharacters.Length; l++)
                {
                  if (character == otherItemMeshAttachmentComponent.MeshAttachmentGroups[j].Configs[k].CompatibleCharacters[l])
                  {
                    shouldAdd = true;
                    break;
                  }
                }

                if (!shouldAdd)
                {
                  continue;
                }

                _attachmentCache.Add(otherItemMeshAttachmentComponent.MeshAttachmentGroups[j].Configs[k]);
              }
            }
          }
        }
      }
    }

    Baker.Clear(true);
    // The skeleton comes from the chosen character, so the item or its nested items must supply at
    // least one configuration.
    Baker.SetSkeleton(character.Skeleton, true);

    Baker.SkinsTransform.GetComponent<SkinnedMeshRenderer>().updateWhenOffscreen = true;
    // The preview rig is moved 1000 units below the origin, kept updating while off screen, and
    // placed with all its children on layer 8.
    Baker.transform.position = Vector3.down * 1000f;
    Baker.SetLOD(ELODState.High);
    Baker.transform.SetLayerRecursive(8);

    foreach (SkinnedMeshAttachmentConfiguration attachmentConfig in _attachmentCache)
    {
      int maskIndex = attachmentConfig.GetMaskIndex(mask);

      Baker.AddAttachment(attachmentConfig, maskIndex, -1);
      Baker.SetColors(_colors[0], _colors[1], _colors[2], attachmentConfig, -1);
    }

    ItemComponentItemPose posedComponent = target.GetComponent<ItemComponentItemPose>();

    if (posedComponent != null)
    {
      posedComponent.RootPose.Data.SkeletonState.Apply(Baker.SkeletonRoot);

      // A stored pose sets both the skeleton and the starting view angle, with roll set to zero.
      Vector3 rot = posedComponent.RootPose.Data.CamState.CameraTRS.GetRotation().eulerAngles;
      _previewRotation.x = rot.x;
      _previewRotation.y = rot.y;
      _previewRotation.z = 0f;
    }
    else
    {
      PreviewCamera.transform.rotation = Quaternion.identity;
    }
  }

  public void SetConsumable(ItemObject consumable)
  {
    _consumable = consumable;
  }

  private void ClearSelectedColor()
  {
    ColorButtons[_colorChannel].SetSelected(false);
    ColorPicker.gameObject.SetActive(false);
  }

  protected override void OnClose()
  {
    base.OnClose();

    ColorPicker.gameObject.SetActive(false);
    _target = null;
    _consumable = null;
  }

  protected override void OnInteractionEnded() { }

  public override void OnTargetSet(GameObject target) { }

  public override bool ShouldLockInput()
  {
    return true;
  }
}
