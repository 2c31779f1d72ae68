/// <summary>
/// Marks a database asset whose contents are dumped as YAML into the asset manifest.
/// </summary>
public interface IHurtDBYAMLDumpInManifest
{
}
