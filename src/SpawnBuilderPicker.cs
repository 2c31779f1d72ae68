/*
 * Level-banded weighted picker that chooses a SpawnObjectBuilder for a given level.
 */
using ParadoxNotion;

public class SpawnBuilderPicker : ObjectPicker<SpawnObjectBuilder>
{
}
