/*
 * Displays one patch as a header with a collapsible list of bullet lines and an optional patch
 * note. SetData fills or grows a pool of Text rows and leaves the entry collapsed. Expand first
 * collapses every other entry in the window's list through ChangeLogWindow.CollapseAll, so only
 * this one stays open.
 */
using UnityEngine;
using UnityEngine.UI;

[SDKScriptAttribute]
public class ChangelogPatchEntry : HurtMonoBehavior
{
    public Text HeaderText;
    public Text PatchnoteText;
    public Button ExpandButton;
    public Image ButtonIcon;
    public RectTransform Container;
    public RectTransform BottomSpacer;
    public GameObject EntryPrefab;

    public Sprite ExpandedSprite;
    public Sprite CollapsedSprite;

    private System.Collections.Generic.List<Text> _texts;

    public ChangeLog Log;
    private bool _isExpanded;

    public void Awake()
    {
        _texts = new System.Collections.Generic.List<Text>();
        ExpandButton.onClick.AddListener(OnClick);
    }

    public void Update()
    {
        // The icon follows _isExpanded every frame, so Expand and Collapse don't need to set it.
        ButtonIcon.sprite = _isExpanded ? CollapsedSprite : ExpandedSprite;
    }

    private void OnClick()
    {
        if (_isExpanded)
        {
            Collapse();
        }
        else
        {
            Expand();
        }
    }

    public void Collapse()
    {
        this._isExpanded = false;
        this.BottomSpacer.gameObject.SetActive(false);
        this.PatchnoteText.gameObject.SetActive(false);
        for (int i = 0; i < _texts.Count; i++)
        {
            _texts[i].gameObject.SetActive(false);
        }
    }

    public void Expand()
    {
        WindowManager.GetWindow<ChangeLogWindow>(false).CollapseAll(this);
        this._isExpanded = true;
        this.BottomSpacer.gameObject.SetActive(true);
        this.PatchnoteText.gameObject.SetActive(!string.IsNullOrEmpty(PatchnoteText.text));
        // Rows beyond this patch's note count stay hidden, and the patch note shows only when it
        // is non-empty.
        for (int i = 0; i < _texts.Count && i < Log.ChangeNotes.Count; i++)
        {
            _texts[i].gameObject.SetActive(true);
        }
        // Keeps the spacer below any rows added after it.
        BottomSpacer.SetAsLastSibling();
    }

    public void SetData(ChangeLog log)
    {
        Log = log;

        HeaderText.text = log.Header;
        PatchnoteText.text = log.PatchNote;

        for (int i = 0; i < Log.ChangeNotes.Count; i++)
        {
            string data = Log.ChangeNotes[i];

            if (_texts.Count <= i)
            {
                GameObject newEntry = UnityEngine.Object.Instantiate(EntryPrefab);
                newEntry.transform.SetParent(Container);
                _texts.Add(newEntry.GetComponent<Text>());
            }

            Text entry = _texts[i];
            entry.gameObject.SetActive(true);
            // Each note gets a bullet, so "Fixed X" becomes "• Fixed X".
            entry.text = $"{'\u2022'} {data}";
        }

        for (int i = Log.ChangeNotes.Count; i < _texts.Count; i++)
        {
            _texts[i].gameObject.SetActive(false);
        }

        // Leaves new data collapsed; the rows set active above stay hidden until Expand.
        Collapse();
    }
}
