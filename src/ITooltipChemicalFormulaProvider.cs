/// <summary>
/// Provides chemical name, molecular formula and measurement unit strings for tooltips.
/// </summary>
public interface ITooltipChemicalFormulaProvider
{
	string GetChemicalName();

	string GetMolecularFormula();

	string GetMeasurementUnit();
}
