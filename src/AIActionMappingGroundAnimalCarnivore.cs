/// <summary>
/// Ground carnivore table: like the aerial one, but with no navigate entry and with an eat action
/// added.
/// </summary>
public class AIActionMappingGroundAnimalCarnivore : AIActionMappingBase<AIActionMappingGroundAnimalCarnivore>
{
	protected override void BuildMappings()
	{
		_mappings = new System.Collections.Generic.Dictionary<System.Type, System.Type>();

		this.AddRootMapping<IIntentionExplore, AIActionExploreGround>();
		this.AddMapping<IIntentionWander, AIActionWanderGround>();
		this.AddMapping<IIntentionMove, AIActionMoveGround>();
		this.AddMapping<IIntentionNavigateToMoving, AIActionNavigateToMoving>();
		this.AddRootMapping<IIntentionDealWithThreats, AIActionDealWithThreats>();
		this.AddMapping<IIntentionFlee, AIActionFlee>();
		this.AddMapping<IIntentionAttack, AIActionAttackGround>();
		this.AddRootMapping<IIntentionMaintainNutrition, AIActionMaintainNutrition>();
		this.AddMapping<IIntentionEat, AIActionCarnivoreEat>();
		this.AddRootMapping<IIntentionRest, AIActionRestGround>();
	}
}
