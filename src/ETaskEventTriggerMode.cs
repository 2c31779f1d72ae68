/// <summary>
/// Task event trigger modes: trigger, before, after or between.
/// </summary>
public enum ETaskEventTriggerMode
{
    Trigger = 0,
    Before = 1,
    After = 2,
    Between = 3,
}
