/// <summary>
/// Callback run as a level pre-build step.
/// </summary>
public interface ILevelPreBuildStepCallback
{
	void OnLevelPreBuildStep();
}
