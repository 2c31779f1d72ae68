/// <summary>
/// Herbivore table that registers only three root intentions: threat handling, ground rest and
/// going home. It registers no sub-intentions such as move or navigate.
/// </summary>
public class AIActionMappingGroundAnimalHerbivore : AIActionMappingBase<AIActionMappingGroundAnimalHerbivore>
{
	protected override void BuildMappings()
	{
		_mappings = new System.Collections.Generic.Dictionary<System.Type, System.Type>();

		this.AddRootMapping<IIntentionDealWithThreats, AIActionDealWithThreats>();
		this.AddRootMapping<IIntentionRest, AIActionRestGround>();
		this.AddRootMapping<IIntentionGoHome, AIActionGoHome>();
	}
}
