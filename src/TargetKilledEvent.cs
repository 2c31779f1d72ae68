/// <summary>
/// Parameterless callback for a target kill.
/// </summary>
public delegate void TargetKilledEvent();
