/*
 * Splits a duration in seconds into day, hour, minute and second fields. It also keeps the raw
 * total in offset, so adding two values and the day fraction both work from the exact seconds.
 */
using System;

public struct GameTime
{
    public int Day;
    public ushort Hour;
    public ushort Minute;
    public double Second;

    // In seconds
    public double offset;

    public GameTime(double offsetParam)
    {
        offset = (double) offsetParam;

        // The offset is cut to whole seconds before integer division. For 90061.5 this gives Day
        // 1, then Hour 1 and Minute 1 from the remainders, leaving Second at 1.5.
        Day = (int) offsetParam/24/60/60;
        offsetParam -= Day*60*60*24;
        Hour = (ushort) ((int) offsetParam/60/60);
        offsetParam -= Hour*60*60;
        Minute = (ushort) ((int) offsetParam/60);
        offsetParam -= Minute*60;
        Second = (double) offsetParam;
    }

    public float DayPercentage
    {
        get
        {
            // The fraction of the current day that has passed, from the leftover seconds over
            // 86400; a NaN result is reported as 0.
            var result = (float)(offset - Day*60*60*24)/24/60/60;

            if (float.IsNaN(result))
                return 0;
            return result;
        }
    }

    public static GameTime operator +(GameTime c1, GameTime c2)
    {
        return new GameTime(c1.offset + c2.offset);
    }

    public override string ToString()
    {
        return string.Format("{0}:{1}:{2} on day {3}", Hour, Minute, Math.Floor(Second), Day);
    }
}
