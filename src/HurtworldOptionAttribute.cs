/*
 * Tags an options field with the menu tab, category key and label key it appears under; subclasses
 * add settings for particular field types.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public class HurtworldOptionAttribute : Attribute
{
	public HurtworldOptionAttribute(EOptionsMenuTab tab, string category, string label)
	{
		this.Tab = tab;
		this.Label = label;
		this.Category = category;
	}

	public EOptionsMenuTab Tab;

	public string Label;

	public string Category;
}
