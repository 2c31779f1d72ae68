/*
 * Holds the active sessions under a shared key so they can all be ended at one scheduled time.
 */
using System.Collections.Generic;

public class KillGroup
{
    public object                                   Key;
    public readonly HashSet<AudioSourceSession>     ActiveSessions = new HashSet<AudioSourceSession>();

    public void KillAllAtTime(double scheduledTime)
    {
        var sessions = ActiveSessions.GetEnumerator();
        while(sessions.MoveNext())
        {
            AudioSourceSession  session = sessions.Current;
            // Each end is the kill time but no earlier than start plus MinLengthBeforeKill, and an
            // existing earlier end is kept. Example: kill at 5, start 4.8, minimum 0.5 gives an
            // end of 5.3.
            double              scheduledEndTime = Mathfx.Max(scheduledTime, session.ScheduledTime + session.SoundConfig.MinLengthBeforeKill);
            if (session.ScheduledEnd <= 0.0 || session.ScheduledEnd > scheduledEndTime)
            {
                session.ScheduledEnd = scheduledEndTime;
                session.Source.SetScheduledEndTime(session.ScheduledEnd);
            }
        }
    }
}
