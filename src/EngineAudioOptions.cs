/// <summary>
/// Engine audio modes: simple or four-channel.
/// </summary>
public enum EngineAudioOptions
{
    Simple = 0,
    FourChannel = 1,
}
