/*
 * Parses changelog text and shows it as expandable patch entries. SetData stores the raw text and
 * reads the newest patch date from the first $VERSION line. NeedsCheck compares that date with
 * when the window was last opened, a date kept in configuration. Each OnOpen rebuilds the entries
 * from the stored text over several frames, and OnClose destroys them. Lines starting with $ that
 * hold $VERSION begin a patch, other $ lines set its patch note, and plain lines become its bullet
 * notes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public struct ChangeLog
{
    public string Header;
    public DateTime PatchDate;
    public List<string> ChangeNotes;
    public string PatchNote;

    /// <summary>
    /// Takes a header line such as "$VERSION x (d)": the first character is dropped, and the text
    /// between the last '(' and the last ')' is parsed as the patch date. The line must have a ')'
    /// after a '(' or Substring throws. A date that won't parse is logged and left at its default.
    /// </summary>
    public ChangeLog(string line)
    {
        Header = line.Substring(1, line.Length - 1);
        ChangeNotes = new List<string>();
        PatchNote = string.Empty;

        int start = Header.LastIndexOf('(') + 1;
        int end = Header.LastIndexOf(')');
        int count = end - start;
        
        string dateText = Header.Substring(start, count);

        if (!DateTime.TryParse(dateText, out PatchDate))
        {
            Debug.LogError("Failed to parse date string " + dateText);
        }
    }

    /// <summary>
    /// Changes only the copy it is called on, so UpdateChangelog copies the value out of its
    /// nullable and writes it back.
    /// </summary>
    public void SetPatchnote(string note)
    {
        PatchNote = note;
    }
}

[SDKScriptAttribute(Exclude = true)]
public class ChangeLogWindow : SimpleWindow<ChangeLogWindow>
{
    public DateTime LastChecked;
    public DateTime LastUpdated;

    public GameObject LoadingSprite;
    public RectTransform Container;
    public GameObject ChangelogPrefab;

    private string _rawData;
    private List<ChangelogPatchEntry> _patchEntries = new List<ChangelogPatchEntry>();

    protected override void InitialiseInternal()
    {
        // A stored value that can't be parsed leaves LastChecked at its default, so NeedsCheck is
        // true for any dated patch.
        if (ConfigurationManager.HasKey("hw_changelogLastChecked"))
        {
            try
            {
                this.LastChecked = DateTime.Parse(ConfigurationManager.GetString("hw_changelogLastChecked", string.Empty));
            }
            catch (Exception exception)
            {
                Debug.LogErrorFormat("Error parsing hw_changelogLastChecked\n{0}", exception);
            }
        }
    }

    protected override void OnOpen()
    {
        this.LastChecked = DateTime.UtcNow;
        // Only the short date is stored, so after a reload LastChecked is midnight of that day.
        ConfigurationManager.SetString("hw_changelogLastChecked", this.LastChecked.ToShortDateString());

        StartCoroutine(UpdateChangelog(this._rawData));
    }

    protected override void OnClose()
    {
        // Entries are destroyed rather than hidden, so every open instantiates them again.
        for (int i = 0; i < _patchEntries.Count; i++)
        {
            Object.Destroy(_patchEntries[i].gameObject);
        }
        _patchEntries.Clear();
    }

    private IEnumerator UpdateChangelog(string data)
    {
        if (data == null)
        {
            yield break;
        }

        // Empty lines are dropped, which lets the loop read line[0] without a length check.
        var lines = data.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);

        LoadingSprite.SetActive(true);
        ChangeLog? currentChangeLog = null;
        int changelogCounter = 0;

        // One pass past the last line, with no line, writes out the final patch.
        for (int i = 0; i <= lines.Length; i++)
        {
            string line = i < lines.Length ? lines[i] : null;

            if (line == null || line[0] == '$')
            {
                if (line == null || line.Contains("$VERSION"))
                {
                    // A patch is written out when the next $VERSION header appears, or after
                    // the last line.
                    if (currentChangeLog != null)
                    {
                        ChangelogPatchEntry entry;
                        if (changelogCounter >= _patchEntries.Count)
                        {
                            // A new entry waits one frame after it is created, which spreads the
                            // instantiation of a long changelog over several frames.
                            ChangelogPatchEntry newEntry = Instantiate(ChangelogPrefab).GetComponent<ChangelogPatchEntry>();
                            newEntry.transform.SetParent(Container);
                            _patchEntries.Add(newEntry);
                            entry = _patchEntries[changelogCounter];
                            yield return null;
                        }
                        else
                        {
                            entry = _patchEntries[changelogCounter];
                        }

                        entry.gameObject.SetActive(true);
                        entry.SetData(currentChangeLog.Value);
                        changelogCounter++;
                    }

                    if (line != null)
                        currentChangeLog = new ChangeLog(line);
                }
                else if (currentChangeLog != null)
                {
                    // Nullable<T>.Value returns a copy, so the edited struct must be stored back.
                    // A later $ line replaces an earlier note.
                    ChangeLog toEdit = currentChangeLog.Value;
                    toEdit.SetPatchnote(line.Substring(1, line.Length - 1));
                    currentChangeLog = toEdit;
                }
            }
            else
            {
                if (currentChangeLog != null)
                {
                    // No write-back is needed here because ChangeNotes is a list reference shared
                    // by every copy of the struct.
                    currentChangeLog.Value.ChangeNotes.Add(line);
                }
                else
                {
                    // Plain lines before the first $VERSION header are skipped and this error is
                    // logged.
                    Debug.LogError("Failed to parse changelog!");
                }
            }
        }

        for (int i = changelogCounter; i < _patchEntries.Count; i++)
        {
            _patchEntries[i].gameObject.SetActive(false);
        }

        // Throws if no patch was written, for example when the data holds no $VERSION header.
        _patchEntries[0].Expand();

        LastUpdated = _patchEntries[0].Log.PatchDate;
        LoadingSprite.SetActive(false);
    }

    public void SetData(string data)
    {
        _rawData = data;

        foreach (string line in data.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
        {
            // Only the first $VERSION header is read, taken as the newest patch; no entries are
            // built until the window opens.
            if (line[0] == '$' && line.Contains("$VERSION"))
            {
                LastUpdated = new ChangeLog(line).PatchDate;
                break;
            }
        }
    }

    public void CollapseAll(ChangelogPatchEntry exclude)
    {
        for (int i = 0; i < _patchEntries.Count; i++)
        {
            // Called from an entry's Expand so that only that entry stays open.
            if (_patchEntries[i] == exclude)
            {
                continue;
            }

            _patchEntries[i].Collapse();
        }
    }

    public bool NeedsCheck()
    {
        return LastUpdated > LastChecked;
    }
}
