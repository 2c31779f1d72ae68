/*
 * Unity event type carrying the biome-affected object that raised it.
 */
using UnityEngine.Events;

public class BiomeEvent : UnityEvent<IBiomeAffectedObject>
{
}
