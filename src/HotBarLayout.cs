using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
[SDKScript]
public class LayoutConfiguration
{
    //The final Rect (in local space) of the content in this column
    public RectTransform Transform;

    //The MAX width that this column can have
    public float MaxWidth;

    //The minimum width this column can shrink down to, if there's not enough room for Max Width
    public float MinWidth;

    /// <summary>
    /// Ensures MinWidth &lt;= MaxWidth by raising Max to Min; after the first line both are equal
    /// when Min was larger.
    /// </summary>
    public void Validate()
    {
        MaxWidth = Mathf.Max(MaxWidth, MinWidth);
        MinWidth = Mathf.Min(MaxWidth, MinWidth);
    }
}

/// <summary>
/// Runs in edit mode so the column widths can be seen in the editor.
/// </summary>
[ExecuteInEditMode]
public class HotBarLayout : HurtMonoBehavior
{
    public LayoutConfiguration LeftColumn;

    public LayoutConfiguration MiddleColumn;

    public LayoutConfiguration RightColumn;

    //How large the margins are between each of the columns
    public float Margin = 1f;

    public void LateUpdate()
    {
        var height = Screen.height;
        LeftColumn.Validate();
        MiddleColumn.Validate();
        RightColumn.Validate();

        LeftColumn.Transform.anchoredPosition = new Vector2(0, 0);
        MiddleColumn.Transform.anchoredPosition = new Vector2(0, 0);
        RightColumn.Transform.anchoredPosition = new Vector2(0, 0);


        // Space for each side column: half of what remains after the middle column's minimum
        // width, less one margin. With width 1920, min 600 and margin 1, that gives 659.
        var semiMiddle = (Screen.width - MiddleColumn.MinWidth) / 2f - Margin;

        // Side columns take MaxWidth when it fits, otherwise the space that is left; MinWidth is
        // not enforced here.
        var leftTargetWidth = System.Math.Min(semiMiddle, LeftColumn.MaxWidth);
        var rightTargetWidth = System.Math.Min(semiMiddle, RightColumn.MaxWidth);
        // The middle column always uses its minimum width.
        var middleTargetWidth = MiddleColumn.MinWidth;

        // Heights come from Screen.height in pixels, whatever the canvas scale.
        LeftColumn.Transform.sizeDelta = new Vector2(leftTargetWidth, height);
        MiddleColumn.Transform.sizeDelta = new Vector2(middleTargetWidth, height);
        RightColumn.Transform.sizeDelta = new Vector2(rightTargetWidth, height);
    }
}
