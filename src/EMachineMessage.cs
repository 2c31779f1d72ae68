/// <summary>
/// Machine messages: broken and fixed, jammed and unjammed, temperature, and speed.
/// </summary>
public enum EMachineMessage
{
    Broken = 0,
    Fixed = 1,
    Temperature = 2,
    Speed = 3,
    Jammed = 4,
    Unjammed = 5,
}
