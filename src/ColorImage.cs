/*
 * Mirrors a picker's color onto an Image: the handler is attached in Awake, detached in OnDestroy,
 * and each new color is assigned to the image field.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using UnityEngine.Events;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Image))]
public class ColorImage : MonoBehaviour
{
	public ColorPicker picker;
	public Image image;

	void Awake()
	{
		picker.onValueChanged.AddListener(ColorChanged);
	}

	void OnDestroy()
	{
		picker.onValueChanged.RemoveListener(ColorChanged);
	}

	public void ColorChanged(Color newColor)
	{
		image.color = newColor;
	}
}
