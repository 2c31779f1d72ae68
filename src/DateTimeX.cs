/*
 * Extension helpers that convert between DateTime and whole seconds since the Unix epoch in UTC,
 * and that format a TimeSpan as a short string in its largest nonzero unit.
 */
using System;

public static class DateTimeX
{
	private static DateTime EpochStart
	{
		get
		{
			return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		}
	}

	public static int ToUtcInt(this DateTime dt)
	{
		dt = dt.ToUniversalTime();
		// The cast drops fractional seconds, so the result only fits dates whose offset from the
		// epoch stays within the Int32 range of seconds.
		return (int)(dt - DateTimeX.EpochStart).TotalSeconds;
	}

	/// <summary>
	/// With roundUp, 2.5 days gives floor 2 plus 1, which is "3d". The seconds branch never adds
	/// the extra.
	/// </summary>
	public static string ToApproximateString(this TimeSpan t, bool roundUp)
	{
		int extra = 0;
		if (roundUp)
		{
			extra = 1;
		}
		double days = Math.Floor(t.TotalDays);
		if (days > 0.0)
		{
			return string.Format("{0}d", days + extra);
		}
		double hours = Math.Floor(t.TotalHours);
		if (hours > 0.0)
		{
			return string.Format("{0}h", hours + extra);
		}
		double minutes = Math.Floor(t.TotalMinutes);
		if (minutes > 0.0)
		{
			return string.Format("{0}m", minutes + extra);
		}
		return string.Format("{0}s", Math.Floor(t.TotalSeconds));
	}

	public static string ToApproximateStringDetailed(this TimeSpan t)
	{
		if (t.Days > 0)
		{
			return string.Format("{0}d:{1}h", t.Days, t.Hours);
		}
		if (t.Hours > 0)
		{
			return string.Format("{0}h:{1}m", t.Hours, t.Minutes);
		}
		if (t.Minutes > 0)
		{
			// Seconds are zero-padded only here, so 3m05s prints as "3m:05s".
			return string.Format("{0}m:{1}s", t.Minutes, t.Seconds.ToString("00"));
		}
		return string.Format("{0}s", t.Seconds);
	}

	public static DateTime FromUTCInt(int utcTime)
	{
		// The value is read as seconds, and the result keeps the epoch's UTC kind.
		return DateTimeX.EpochStart + new TimeSpan(0, 0, 0, utcTime);
	}
}
