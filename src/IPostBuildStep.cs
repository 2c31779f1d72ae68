/// <summary>
/// Build step with a post-build call and a post-post-build call.
/// </summary>
public interface IPostBuildStep
{
	void OnPostbuild();

	void OnPostPostbuild();
}
