/*
 * Shows chemical name, molecular formula and measurement unit for items that implement the
 * chemical provider interface, and returns false for any other item.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipChemicalPanel : TooltipPanelBase
{
	public GameObject ChemicalNameLabel;
	public Text ChemicalNameText;
	public GameObject MolecularFormulaLabel;
	public Text MolecularFormulaText;
	public GameObject MeasurementUnitLabel;
	public Text MeasurementUnit;

	public override EToolTipPanel GetPanelType()
	{
		return EToolTipPanel.ChemicalFormula;
	}

	public override bool SetData(IItemComponentObject instance, IItemComponentObject comparer)
	{
        ITooltipChemicalFormulaProvider chemicalInfo = instance as ITooltipChemicalFormulaProvider;
		if (chemicalInfo == null) return false;
		
		ChemicalNameText.text = chemicalInfo.GetChemicalName();
		MolecularFormulaText.text = chemicalInfo.GetMolecularFormula();
		MeasurementUnit.text = chemicalInfo.GetMeasurementUnit();
		
		// Each caption and its value are shown or hidden together, based on whether the assigned
		// value is empty. For example, an item with no formula shows neither the formula caption
		// nor its text.
		MolecularFormulaLabel.SetActive(!string.IsNullOrEmpty(MolecularFormulaText.text));
		MolecularFormulaText.gameObject.SetActive(!string.IsNullOrEmpty(MolecularFormulaText.text));
		MeasurementUnitLabel.SetActive(!string.IsNullOrEmpty(MeasurementUnit.text));
		MeasurementUnit.gameObject.SetActive(!string.IsNullOrEmpty(MeasurementUnit.text));
		ChemicalNameLabel.SetActive(!string.IsNullOrEmpty(ChemicalNameText.text));
		ChemicalNameText.gameObject.SetActive(!string.IsNullOrEmpty(ChemicalNameText.text));
		return true;
	}
}
