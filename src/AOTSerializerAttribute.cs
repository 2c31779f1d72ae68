/// <summary>
/// Another clone attribute subclass that only inherits the base clone flags.
/// </summary>
public class AOTSerializerAttribute : AOTCloneAttribute
{
}
