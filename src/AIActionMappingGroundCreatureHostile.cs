/// <summary>
/// Hostile ground creature table with explore, threat handling and ground rest as roots. Ground
/// move, ground navigate, moving-target navigation, flee and ground attack are its sub-actions.
/// Unlike the carnivore tables, it registers no wander action and no nutrition root.
/// </summary>
public class AIActionMappingGroundCreatureHostile : AIActionMappingBase<AIActionMappingGroundCreatureHostile>
{
	protected override void BuildMappings()
	{
		_mappings = new System.Collections.Generic.Dictionary<System.Type, System.Type>();

		this.AddRootMapping<IIntentionExplore, AIActionExploreGround>();
		this.AddMapping<IIntentionMove, AIActionMoveGround>();
		this.AddMapping<IIntentionNavigate, AIActionNavigateGround>();
		this.AddMapping<IIntentionNavigateToMoving, AIActionNavigateToMoving>();
		this.AddRootMapping<IIntentionDealWithThreats, AIActionDealWithThreats>();
		this.AddMapping<IIntentionFlee, AIActionFlee>();
		this.AddMapping<IIntentionAttack, AIActionAttackGround>();
		this.AddRootMapping<IIntentionRest, AIActionRestGround>();
	}
}
