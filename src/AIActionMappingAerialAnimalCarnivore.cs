/// <summary>
/// Maps each intention interface to the aerial action that carries it out for a flying carnivore.
/// Explore, threat handling, nutrition and rest are registered as root intentions, so GetMappings
/// creates one instance of each for every entity it is called with. The dictionary assigned at the
/// start of BuildMappings replaces the one the base class has just created. Because the tables are
/// static per subclass, they are built only once.
/// </summary>
public class AIActionMappingAerialAnimalCarnivore : AIActionMappingBase<AIActionMappingAerialAnimalCarnivore>
{
	protected override void BuildMappings()
	{
		_mappings = new System.Collections.Generic.Dictionary<System.Type, System.Type>();

		this.AddRootMapping<IIntentionExplore, AIActionExploreAerial>();
		this.AddMapping<IIntentionWander, AIActionWanderAerial>();
		this.AddMapping<IIntentionMove, AIActionMoveAerial>();
		this.AddMapping<IIntentionNavigate, AIActionNavigateAerial>();
		this.AddMapping<IIntentionNavigateToMoving, AIActionNavigateToMoving>();
		this.AddRootMapping<IIntentionDealWithThreats, AIActionDealWithThreats>();
		this.AddMapping<IIntentionFlee, AIActionFlee>();
		this.AddMapping<IIntentionAttack, AIActionAttackAerial>();
		this.AddRootMapping<IIntentionMaintainNutrition, AIActionMaintainNutrition>();
		this.AddMapping<IIntentionFindFood, AIActionFindFood>();
		this.AddRootMapping<IIntentionRest, AIActionRestAerial>();
	}
}
