// Token: 0x02000524 RID: 1316
public interface ITooltipChemicalFormulaProvider
{
	// Token: 0x06001F4C RID: 8012
	string GetChemicalName();

	// Token: 0x06001F4D RID: 8013
	string GetMolecularFormula();

	// Token: 0x06001F4E RID: 8014
	string GetMeasurementUnit();
}
