/// <summary>
/// Two fluid event types, ApplyEntityEffect at 0 and RemoveEntityEffect at 1.
/// </summary>
[SDKEnum]
public enum EEntityFluidEventType
{
	ApplyEntityEffect,
	RemoveEntityEffect
}
