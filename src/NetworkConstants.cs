/// <summary>
/// The net simulation tick shared by owners, proxies and the server.
/// </summary>
public static class NetworkConstants
{
    /// <summary>
    /// Simulation ticks per second of network time.
    /// </summary>
    public const int TICK_RATE = 30;

    public const double FIXED_TIMESTEP_DOUBLE = 1.0 / TICK_RATE;

    public const float FIXED_TIMESTEP = (float)FIXED_TIMESTEP_DOUBLE;
}
