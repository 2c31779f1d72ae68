/// <summary>
/// Ambient source with weight, volume, blend type and label, ticked with a delta time and cleaned
/// up at the end.
/// </summary>
public interface IAmbientSource
{
    float GetWeight();
    void SetWeight(float weight);
    void SetVolume(float volume);
    EAmbientBlendType GetBlendType();
    void Think(float deltaTime);
    void CleanUp();

    string Label { get; set; }
}
