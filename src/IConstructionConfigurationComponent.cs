/// <summary>
/// Marks a component of a ConstructionConfiguration. Components are stored as JSON rows and
/// rebuilt on deserialize, then looked up by type through GetComponent/GetComponents.
/// </summary>
public interface IConstructionConfigurationComponent
{
}
