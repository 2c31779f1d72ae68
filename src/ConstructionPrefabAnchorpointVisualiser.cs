using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This class visualizes the attachment point locations and rotations of a structure to the player that is building it.
/// </summary>

[SDKScript]
public class ConstructionPrefabAnchorpointVisualiser : Singleton<ConstructionPrefabAnchorpointVisualiser>
{
    #region 'Public Fields'

    /// <summary>
    /// The x axis model.
    /// </summary>
    public Image AxisX;

    /// <summary>
    /// The y axis model.
    /// </summary>
    public Image AxisY;

    /// <summary>
    /// The z axis model.
    /// </summary>
    public Image AxisZ;

    /// <summary>
    /// The arrow indicating that the anchor point is pointed forward.
    /// </summary>
    public Image ForwardArrow;

    /// <summary>
    /// The arrow indicating that the anchor point is pointed backward.
    /// </summary>
    public Image BackArrow;

    /// <summary>
    /// The arrow indicating that the anchor point is pointed to the left.
    /// </summary>
    public Image LeftArrow;

    /// <summary>
    /// The arrow indicating that the anchor point is pointed to the right.
    /// </summary>
    public Image RightArrow;

    /// <summary>
    /// The arrow indicating that the anchor point is pointed upwards.
    /// </summary>
    public Image UpArrow;

    /// <summary>
    /// The arrow indicating that the anchor point is pointed downwards.
    /// </summary>
    public Image DownArrow;

    /// <summary>
    /// The glow indicator.
    /// </summary>
    public Image Glow;

    /// <summary>
    /// The color of the currently focused attachment on this structure.
    /// </summary>
    public Color CurrentArrowColor;

    /// <summary>
    /// The color of the other anchor points on this structure.
    /// </summary>
    public Color OtherArrowColor;

    #endregion

    #region 'Public Methods'

    /// <summary>
    /// Set up the visualiser.
    /// </summary>
    /// <param name="position">The position that this instance should be at.</param>
    /// <param name="currentKey">The currently focused rotation key.</param>
    /// <param name="allKeys">All of the available rotation choices.</param>
    public void SetData(Vector3 position, sbyte currentKey, List<sbyte> allKeys)
    {
        transform.position = position;

        // With zero or one rotation choice there is nothing to choose between, so every arrow and
        // the glow are hidden. The position is still applied.
        if (allKeys.Count <= 1)
        {
            DisableAll();
            return;
        }

        // Only the six keys handled in GetArrowFromRotKey map to an arrow. Any other key yields
        // null.
        Image currentIndicator = GetArrowFromRotKey(currentKey);

        currentIndicator.enabled = true;
        currentIndicator.color = CurrentArrowColor;

        // Every arrow except the current one is switched off first. The loop below switches back
        // on only those named in allKeys, so arrows shown for an earlier key set do not linger.
        if (currentIndicator != ForwardArrow && ForwardArrow.enabled)
            ForwardArrow.enabled = false;

        if (currentIndicator != BackArrow && BackArrow.enabled)
            BackArrow.enabled = false;

        if (currentIndicator != LeftArrow && LeftArrow.enabled)
            LeftArrow.enabled = false;

        if (currentIndicator != RightArrow && RightArrow.enabled)
            RightArrow.enabled = false;

        if (currentIndicator != UpArrow && UpArrow.enabled)
            UpArrow.enabled = false;

        if (currentIndicator != DownArrow && DownArrow.enabled)
            DownArrow.enabled = false;

        // The glow copies the current arrow's position and rotation, so it always sits on the
        // focused arrow.
        Glow.enabled = true;
        Glow.transform.position = currentIndicator.transform.position;
        Glow.transform.rotation = currentIndicator.transform.rotation;

        for (int i = 0; i < allKeys.Count; i++)
        {
            sbyte key = allKeys[i];
            // Skipping the current key keeps its CurrentArrowColor from being overwritten by
            // OtherArrowColor. Duplicates of the current key in the list are skipped as well.
            if (key == currentKey) continue;
            
            Image otherIndicator = GetArrowFromRotKey(key);

            otherIndicator.enabled = true;
            otherIndicator.color = OtherArrowColor;
        }
    }

    /// <summary>
    /// Disable all of the indicators.
    /// </summary>
    public void DisableAll()
    {
        // Each image is switched off only if it is on, so calling this on an already hidden
        // visualiser changes nothing.
        if (ForwardArrow.enabled)
            ForwardArrow.enabled = false;
        
        if (BackArrow.enabled)
            BackArrow.enabled = false;

        if (LeftArrow.enabled)
            LeftArrow.enabled = false;

        if (RightArrow.enabled)
            RightArrow.enabled = false;

        if (UpArrow.enabled)
            UpArrow.enabled = false;

        if (DownArrow.enabled)
            DownArrow.enabled = false;
        
        if (Glow.enabled)
            Glow.enabled = false;
    }

    #endregion

    #region 'Private Methods'

    /// <summary>
    /// Maps a rotation key to its arrow exactly as listed. Keys not listed return null.
    /// </summary>
    private Image GetArrowFromRotKey(sbyte key)
    {
        Image image;

        switch (key)
        {
            case 0:
                image = BackArrow;
                break;
            case 8:
                image = ForwardArrow;
                break;
            case 12:
                image = LeftArrow;
                break;
            case 4:
                image = RightArrow;
                break;
            case 3:
                image = UpArrow;
                break;
            case 1:
                image = DownArrow;
                break;
            default:
                image = null;
                break;
        }
        
        return image;
    }

    #endregion
}
