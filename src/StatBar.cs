/*
 * Abstract base for HUD bars that each show one fluid effect's value on sliders with rising and
 * falling arrows. Awake gives the bar a private copy of its fill material, so the scrolling driven
 * by SetMaterialVelocity moves only this bar. Start caches the shader property id and applies the
 * initial alert level. ChangeAlertLevel stores the level, alert text and Priority, and SetIsOpen
 * widens the layout for levels above 1. Subclasses supply SetBar and the per-tick Think.
 */
using System;
using Rewired.Utils;
using UnityEngine;
using UnityEngine.UI;

public abstract class StatBar : HurtMonoBehavior {
    public Slider        GoodSlider;
    public Slider        SecondarySlider;
    public Image         IconImage;
    public Slider        ArrowDownSlider;
    public GameObject    ArrowDownSliderGO;
    public Slider        ArrowUpSlider;
    public GameObject    ArrowUpSliderGO;
    public Text          ArrowDownText;
    public Text          ArrowUpText;
    public Text          DisplayText;
    public float         DownArrowOffset;
    public float         UpArrowOffset;
    public RectTransform SliderPanel;
    public float         FlashRate = 1f;

    /// <summary>
    /// Mirrors the current alert level; ChangeAlertLevel sets it.
    /// </summary>
    [NonSerialized]
    public float Priority;

    [NonSerialized]
    public RectTransform RectTransform;

    [NonSerialized]
    public LayoutElement LayoutElement;

    [NonSerialized]
    public EntityFluidEffectKey Type;

    [NonSerialized]
    public Image FlashingIcon;

    protected IFluidEffectStatBar FluidEffect;
    protected bool                FlashOn;
    protected float               NextFade;
    protected int                 CurrentAlertLevel;
    protected LocalizedTerm       CurrentAlertString;
    protected bool                LastIsOpen;
    protected float               MaxValue;
    protected float               MinValue;
    /// <summary>
    /// Last whole-second time shown on the arrows. ChangeAlertLevel resets it to 0 so that the next
    /// time update is compared against a fresh value.
    /// </summary>
    protected int                 CurrentTimeValue;

    protected int      VelocityPropertyId;
    protected float    VelocityOffset;
    protected Material MaterialInstance;

    public virtual void Awake() {
        this.RectTransform           = GetComponent<RectTransform>();
        this.LayoutElement           = GetComponent<LayoutElement>();
        // Instantiating the material keeps _Direction writes off the shared asset. The secondary
        // slider shares this copy only if its fill rect has a child image.
        this.MaterialInstance =
            Instantiate(this.GoodSlider.fillRect.GetChild(0).GetComponent<Image>().material);
        this.GoodSlider.fillRect.GetChild(0).GetComponent<Image>().material = this.MaterialInstance;
        if (this.SecondarySlider.fillRect.childCount > 0) {
            this.SecondarySlider.fillRect.GetChild(0).GetComponent<Image>().material =
                this.MaterialInstance;
        }
    }

    public void Start() {
        this.VelocityPropertyId = Shader.PropertyToID("_Direction");
        this.CurrentAlertString = default(LocalizedTerm);
        this.ChangeAlertLevel(this.CurrentAlertLevel, this.CurrentAlertString.String);
        this.LastIsOpen = false;
    }

    /// <summary>
    /// Open means alert level 2 or higher, and layout is touched only when that state flips. Open
    /// doubles the icon offset and width from 15/30 to 30/60, narrows the slider panel by 60
    /// instead of 30, shows the text and sets the row height to 60 instead of 30.
    /// </summary>
    public void SetIsOpen() {
        var open = CurrentAlertLevel > 1;

        if (open != this.LastIsOpen) {
            this.LastIsOpen = open;
            var iconRect   = IconImage.rectTransform;
            var anchorPosX = open ? 30 : 15;
            iconRect.anchoredPosition      = new Vector2(anchorPosX, iconRect.anchoredPosition.y);
            this.SliderPanel.anchoredPosition = new Vector2(anchorPosX, this.SliderPanel.anchoredPosition.y);

            var width = open ? 60 : 30;
            iconRect.sizeDelta             = new Vector2(width, iconRect.sizeDelta.y);
            this.SliderPanel.sizeDelta = new Vector2(open ? -60 : -30, this.SliderPanel.sizeDelta.y);
            this.DisplayText.gameObject.SetActive(open);
            this.LayoutElement.minHeight = open ? 60 : 30;
        }
    }

    /// <summary>
    /// Accumulates velocity × deltaTime × 4 and writes Repeat(-offset × 2, 1) into the x component
    /// of _Direction, so the fill texture scrolls with the trend. An offset of 0.3 gives 0.4.
    /// </summary>
    protected void SetMaterialVelocity(float velocity) {
        this.VelocityOffset += velocity * Time.deltaTime * 4f;
        this.MaterialInstance.SetVector(this.VelocityPropertyId, new Vector4(Mathf.Repeat(-this.VelocityOffset * 2f, 1f), 0f, 0f, 0f));
    }

    public virtual void ChangeAlertLevel(int newLevel, string alertString = "") {
        this.CurrentAlertLevel  = newLevel;
        this.CurrentAlertString = new LocalizedTerm(alertString);
        this.IconImage.CrossFadeAlpha(1, 0.1f, true);
        this.CurrentTimeValue = 0;
        this.Priority         = this.CurrentAlertLevel;
        this.DisplayText.text = this.CurrentAlertString.String;
    }

    public virtual void SetBar(IFluidEffectStatBar item, EntityFluidEffectKey key, bool isAlertBox) {
        this.Type = key;
    }

    public abstract void Think();
}
