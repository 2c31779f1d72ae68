/*
 * Keeps a renderer's material color equal to the picker's color: it is set once at start, then
 * again on each value change.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColorPickerTester : MonoBehaviour
{
	public Renderer rendererNew;
	public ColorPicker picker;

	void Start()
	{
		picker.onValueChanged.AddListener(delegate(Color color)
		{
			rendererNew.material.color = color;
		});
		rendererNew.material.color = picker.CurrentColor;

	}

	// Update is called once per frame
	void Update()
	{

	}
}
