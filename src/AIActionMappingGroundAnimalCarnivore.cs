/// <summary>
/// Ground carnivore table: like the aerial one, with ground actions and an eat action added.
/// </summary>
public class AIActionMappingGroundAnimalCarnivore : AIActionMappingBase<AIActionMappingGroundAnimalCarnivore>
{
	protected override void BuildMappings()
	{
		// This replaces the dictionary GetMappings created just before the call, but the root list
		// is kept, so AddRootMapping still has a list to append to.
		_mappings = new System.Collections.Generic.Dictionary<System.Type, System.Type>();

		// Four roots are registered here, and GetMappings instantiates them in this order.
		this.AddRootMapping<IIntentionExplore, AIActionExploreGround>();
		this.AddMapping<IIntentionWander, AIActionWanderGround>();
		this.AddMapping<IIntentionMove, AIActionMoveGround>();
		this.AddMapping<IIntentionNavigate, AIActionNavigateGround>();
		this.AddMapping<IIntentionNavigateToMoving, AIActionNavigateToMoving>();
		this.AddRootMapping<IIntentionDealWithThreats, AIActionDealWithThreats>();
		this.AddMapping<IIntentionFlee, AIActionFlee>();
		this.AddMapping<IIntentionAttack, AIActionAttackGround>();
		this.AddRootMapping<IIntentionMaintainNutrition, AIActionMaintainNutrition>();
		this.AddMapping<IIntentionFindFood, AIActionFindFood>();
		// Eat is a plain mapping, so it runs only when a parent action creates it, never as a
		// root.
		this.AddMapping<IIntentionEat, AIActionCarnivoreEat>();
		this.AddRootMapping<IIntentionRest, AIActionRestGround>();
	}
}
