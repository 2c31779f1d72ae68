/// <summary>
/// A component type with no fields or behaviour of its own.
/// </summary>
public class EntityStatsBuilderRenewableResourceNode : HurtMonoBehavior
{
}
