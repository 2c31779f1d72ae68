/// <summary>
/// Who a replicated property is sent to (see ReplicationPropertyAttribute).
/// </summary>
public enum EReplicationType
{
	All
}
