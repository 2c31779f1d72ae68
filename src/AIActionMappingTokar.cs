/// <summary>
/// Ground table for Tokar with the same roots as the ground carnivore table. Here both
/// IIntentionAttackCharacter and IIntentionEat map to AIActionAttackCharacterPack, so a request to
/// eat runs the pack chase-and-attack action. No separate IIntentionAttack mapping is registered in
/// this table.
/// </summary>
public class AIActionMappingTokar : AIActionMappingBase<AIActionMappingTokar>
{
	protected override void BuildMappings()
	{
		_mappings = new System.Collections.Generic.Dictionary<System.Type, System.Type>();

		this.AddRootMapping<IIntentionExplore, AIActionExploreGround>();
		this.AddMapping<IIntentionWander, AIActionWanderGround>();
		this.AddMapping<IIntentionMove, AIActionMoveGround>();
		this.AddMapping<IIntentionNavigate, AIActionNavigateGround>();
		this.AddMapping<IIntentionNavigateToMoving, AIActionNavigateToMoving>();
		this.AddRootMapping<IIntentionDealWithThreats, AIActionDealWithThreats>();
		this.AddMapping<IIntentionFlee, AIActionFlee>();
		this.AddMapping<IIntentionAttackCharacter, AIActionAttackCharacterPack>();
		this.AddRootMapping<IIntentionMaintainNutrition, AIActionMaintainNutrition>();
		this.AddMapping<IIntentionFindFood, AIActionFindFood>();
		this.AddMapping<IIntentionEat, AIActionAttackCharacterPack>();
		this.AddRootMapping<IIntentionRest, AIActionRestGround>();
	}
}
