using System;

/// <summary>
/// Marks a field for replication to the given receivers, and optionally for saving.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class ReplicationPropertyAttribute : Attribute
{
	public EReplicationType ReplicationType { get; private set; }

	public bool Persistent { get; set; }

	public ReplicationPropertyAttribute(EReplicationType replicationType)
	{
		ReplicationType = replicationType;
	}
}
