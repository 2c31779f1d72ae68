/// <summary>
/// Build step with a pre-build call and a post-pre-build call.
/// </summary>
public interface IPreBuildStep
{
	void OnPrebuild();

	void OnPostPrebuild();
}
