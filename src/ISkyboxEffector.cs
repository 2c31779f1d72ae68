/// <summary>
/// Processes a skybox.
/// </summary>
public interface ISkyboxEffector
{
	void Process(ISkybox skybox);
}
