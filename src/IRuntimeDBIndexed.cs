/// <summary>
/// Object given and queried for an int id.
/// </summary>
[SDKScript]
public interface IRuntimeDBIndexed
{
	void SetId(int Id);

	int GetId();
}
