/// <summary>
/// Parameterless void callback.
/// </summary>
public delegate void SimpleDelegate();
